/*
 * Fills a record with fixed sample values plus signature and photo paths from the command line. It
 * writes the record through Templates/Record.docx beside the program and prints the output's full
 * path.
 */
using System;
using System.IO;
using OfficePlugIns;

namespace Example
{
    /// <summary>
    /// 用法：Example.exe 输出.docx 报案人签名 侦查员签名 侦查员2签名 照片文件夹...
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            OfficePlugInsCsharpClass record = new OfficePlugInsCsharpClass();
            record.Insert_Tqbl_Datas("record_No", "2026-0001");
            record.Insert_Tqbl_Datas("unit_Name", "刑侦大队");
            record.setCaseReasonAndTime("盗窃案", "2026-12-01 10:00");
            record.AddFileList("1", "现场照片", "图片", "现场", "jpg", "9e107d9d372bb6826bd81d3542a419d6", "无");
            record.AddFileList("2", "监控录像", "视频", "物业", "mp4", "e4d909c290d0fb1ca068ffaddf22cbd0", "无");
            // args[0] to args[3] must all be given, or this indexing throws before anything is
            // written.
            record.AddReportSign(args[1]);
            record.SetSignPic(args[2], args[3]);
            // Each argument from the fifth on is one photo folder, added in the order given.
            for (int i = 4; i < args.Length; i++)
            {
                record.AddInspectionPhotos(args[i]);
            }
            record.ExportRecord(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "Record.docx"), args[0]);
            Console.WriteLine(Path.GetFullPath(args[0]));
        }
    }
}
