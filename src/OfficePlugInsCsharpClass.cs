/*
 * Fills a Word template with Spire.Doc and saves the result as .docx. Callers first stage data
 * through the Insert/Add/Set methods: text replacement pairs, case reason and time, file-list
 * rows, photo directories and signature image paths. ExportRecord then loads the template into the
 * shared doc field and runs the export steps in a fixed order. Those steps write the file rows
 * into the first table, replace placeholder text, build a photo table at each numbered bookmark,
 * place signature images at bookmarks, and finally save and close. All staged data lives in
 * instance fields that are never cleared, so a second ExportRecord on the same instance reuses
 * every earlier entry.
 */
using Spire.Doc;
using Spire.Doc.Documents;
using Spire.Doc.Fields;
using Spire.Doc.Formatting;
using Spire.Doc.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;


namespace OfficePlugIns
{
    public class OfficePlugInsCsharpClass
    {
        #region 变量
        /// <summary>
        /// Shared by every export method; it holds the template only after LoadFromFile in
        /// ExportRecord, so the export steps rely on that call having run first.
        /// </summary>
        Spire.Doc.Document doc = new Spire.Doc.Document();

        /// <summary>
        /// 替换字典
        /// </summary>
        Dictionary<String, String> replacedatas = new Dictionary<string, string>();

        // 工作说明
        string case_Reason = "";
        /// <summary>
        /// These two values replace the literal placeholders "case_Reason" and "extract_Time" in
        /// ExportDoc; both default to empty, so if they are never set the placeholders are simply
        /// erased.
        /// </summary>
        string extract_Time = "";


        // 附件批次表数据集合
        List<Tuple<string, string, string, string, string, string, string>> listDatas = new List<Tuple<string, string, string, string, string, string, string>>();

        /// <summary>
        /// Each entry is a directory of images; its position i selects bookmark picListTitle{i} and
        /// photo number D{i+1}.
        /// </summary>
        List<string> picsPathList = new List<string>();

        // 报案人签名列表
        ArrayList reporterSigns = new ArrayList();
        // 侦查员签名
        string investigatorsSign = "";
        // 侦查员2签名
        string investigators2Sign = "";

        #endregion


        /// <summary>
        /// 添加替换数据
        /// </summary>
        /// <param name="oldString"></param>
        /// <param name="newString"></param>
        public void Insert_Tqbl_Datas(string oldString, string newString)
        {
            //替换原记录表
            replacedatas.Add(oldString, newString);
        }

        /// <summary>
        /// 导出记录表文件
        /// </summary>
        /// <returns></returns>
        public bool ExportDoc()
        {
            // Any exception stops the remaining replacements and returns false; replacements
            // already applied stay in doc.
            try
            {
                foreach (KeyValuePair<String, String> kvp in replacedatas)
                {
                    // 替换文本
                    string value = kvp.Value;
                    // A null value becomes empty, so its placeholder is removed rather than left
                    // in place.
                    if (value == null)
                    {
                        value = "";
                    }
                    // The two true flags make the match case sensitive and whole-word, so a key
                    // that appears inside a longer word is not replaced.
                    doc.Replace(kvp.Key, value, true, true);
                }
                // 案由和提取时间
                doc.Replace("case_Reason", case_Reason, true, true);
                // These run after the dictionary pass, so a dictionary key equal to either
                // placeholder takes effect first.
                doc.Replace("extract_Time", extract_Time, true, true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 设置案由和提取时间
        /// </summary>
        /// <param name="case_reason"></param>
        /// <param name="extract_time"></param>
        public void setCaseReasonAndTime(string case_reason, string extract_time)
        {
            case_Reason = case_reason;
            extract_Time = extract_time;
        }

        /// <summary>
        /// 添加文件信息
        /// </summary>
        /// <param name="fileNo">编号</param>
        /// <param name="fileName">名称</param>
        /// <param name="fileType">类型</param>
        /// <param name="fileSrc">来源</param>
        /// <param name="fileFormat">格式</param>
        /// <param name="fileMd5">MD5</param>
        /// <param name="fileRemark">备注</param>
        public void AddFileList(string fileNo, string fileName,string fileType, string fileSrc, string fileFormat, string fileMd5, string fileRemark)
        {
            // Rows keep insertion order, which becomes their order in the table; Insert_Tqbl_Datas
            // by contrast throws on a duplicate key because Dictionary.Add rejects it.
            listDatas.Add(Tuple.Create<string, string,string,string, string, string, string>(fileNo, fileName,fileType, fileSrc, fileFormat, fileMd5, fileRemark));
        }

        /// <summary>
        /// 导出附件批次表
        /// </summary>
        public void ExportListDoc()
        {

            //获取word中的第一个表格     
            Table table = doc.Sections[0].Tables[0] as Table;
            //表格格式化
            table.AutoFit(AutoFitBehaviorType.AutoFitToContents);
            //给表格添加行
            if (listDatas.Count > 0)
            {
                // Data starts at row index 3 of the template's first table, so rows 0 to 2 are
                // left untouched.
                int rowStart = 3;
                int columnTotal = 7;
                int rowTotal = listDatas.Count;
                // The cell at row 3, column 0 is split into 7 columns by one row per entry; for
                // example, 2 entries yield rows 3 and 4 with 7 cells each.
                table.Rows[rowStart].Cells[0].SplitCell(columnTotal, rowTotal);



                // Entry k fills row 3+k, with Item1 to Item7 going into columns 0 to 6: number,
                // name, type, source, format, MD5 and remark.
                foreach (var item in listDatas)
                {
                    TextRange range1 = table[rowStart, 0].AddParagraph().AppendText(item.Item1);
                    range1.CharacterFormat.FontName = "仿宋_GB2312";
                    range1.CharacterFormat.FontSize = 10.5F;

                    TextRange range2 = table[rowStart, 1].AddParagraph().AppendText(item.Item2);
                    range2.CharacterFormat.FontName = "仿宋_GB2312";
                    range2.CharacterFormat.FontSize = 10.5F;

                    TextRange range3 = table[rowStart, 2].AddParagraph().AppendText(item.Item3);
                    range3.CharacterFormat.FontName = "仿宋_GB2312";
                    range3.CharacterFormat.FontSize = 10.5F;

                    TextRange range4 = table[rowStart, 3].AddParagraph().AppendText(item.Item4);
                    range4.CharacterFormat.FontName = "仿宋_GB2312";
                    range4.CharacterFormat.FontSize = 10.5F;

                    TextRange range5 = table[rowStart, 4].AddParagraph().AppendText(item.Item5);
                    range5.CharacterFormat.FontName = "仿宋_GB2312";
                    range5.CharacterFormat.FontSize = 10.5F;

                    TextRange range6 = table[rowStart, 5].AddParagraph().AppendText(item.Item6);
                    range6.CharacterFormat.FontName = "仿宋_GB2312";
                    range6.CharacterFormat.FontSize = 10.5F;

                    TextRange range7 = table[rowStart, 6].AddParagraph().AppendText(item.Item7);
                    range7.CharacterFormat.FontName = "仿宋_GB2312";
                    range7.CharacterFormat.FontSize = 10.5F;

                    rowStart++;
                }
            }


        }

        /// <summary>
        /// 添加照片批次
        /// </summary>
        /// <param name="picsPath"></param>
        public void AddInspectionPhotos(string picsPath)
        {
            picsPathList.Add(picsPath);
        }

        /// <summary>
        ///  填充现场勘查证据照片
        /// </summary>
        public void ExportInspectionPhotos()
        {
            // i is incremented when the bookmark names are built, before any step can fail, so a
            // directory that throws still uses up its index and the next directory moves on to the
            // next bookmark.
            int i = 0;
            string bookMarkPrefix = "picListTitle";
            string wordMarkPrefix = "picListExcel";
            BookmarksNavigator bookMarkNavigator = new BookmarksNavigator(doc);
            foreach (string dir in picsPathList)
            {
                try
                {
                    string bookMarkTitle = bookMarkPrefix + i.ToString();
                    // The post-increment means the bookmark uses the 0-based index while num below
                    // sees the 1-based value: the first directory targets picListTitle0 and is
                    // numbered D01.
                    string wordMarkExcel = wordMarkPrefix + (i++).ToString();

                    bookMarkNavigator.MoveToBookmark(bookMarkTitle, true, true);


                    ////在bookmark位置添加表
                    Table table = new Table(doc, true);
                    // Layout: rows 0 and 1 are split into label/value pairs (number, remark), and
                    // row 2 stays a single cell that receives every photo.
                    table.ResetCells(3, 1);
                    table.Rows[0].Cells[0].SplitCell(2, 1);
                    table.Rows[1].Cells[0].SplitCell(2, 1);
                    TextRange range = table[0, 0].AddParagraph().AppendText("编号");
                    range.CharacterFormat.FontName = "仿宋";
                    range.CharacterFormat.FontSize = 16;
                    range.OwnerParagraph.Format.HorizontalAlignment = HorizontalAlignment.Center;
                    table[0, 0].SetCellWidth(60, CellWidthType.Point);
                    // d2 pads to two digits: i = 1 gives "D01" and i = 12 gives "D12".
                    string num = "D" + string.Format("{0:d2}", i);
                    TextRange range2 = table[0, 1].AddParagraph().AppendText(num);
                    range2.CharacterFormat.FontSize = 16;
                    range2.CharacterFormat.FontName = "仿宋";
                    range2.OwnerParagraph.Format.HorizontalAlignment = HorizontalAlignment.Center;

                    TextRange range3 = table[1, 0].AddParagraph().AppendText("备注");
                    range3.CharacterFormat.FontSize = 16;
                    range3.CharacterFormat.FontName = "仿宋";
                    range3.OwnerParagraph.Format.HorizontalAlignment = HorizontalAlignment.Center;
                    table[1, 0].SetCellWidth(60, CellWidthType.Point);
                    TextRange range4 = table[1, 1].AddParagraph().AppendText("物证原始照片");
                    range4.CharacterFormat.FontSize = 16;
                    range4.CharacterFormat.FontName = "仿宋";
                    range4.OwnerParagraph.Format.HorizontalAlignment = HorizontalAlignment.Center;

                    TableCell cell = table.Rows[2].Cells[0];
                    // Every file in the directory, without subfolders, is loaded as an image; a
                    // file Image.FromFile cannot read throws, and the catch skips the rest of that
                    // directory, including the table insertion.
                    string[] files = System.IO.Directory.GetFiles(dir);
                    //按文件名排序
                    Array.Sort(files, new FileNameSort());
                    foreach (string file in files)
                    {

                        #region 添加图片到Word
                        Paragraph paragraph = cell.AddParagraph();

                        //直接添加图片
                        Image image = Image.FromFile(file);


                        DocPicture pic = paragraph.AppendPicture(image);
                        //设置图片大小
                        pic.Width = 400;
                        // Keeps the aspect ratio at a width of 400: an 800×600 image gets 600 /
                        // (800 / 400) = 300.
                        pic.Height = (float)(image.Height * 1.0 / (image.Width * 1.0 / pic.Width));
                        image.Dispose();
                        paragraph.Format.HorizontalAlignment = HorizontalAlignment.Center;
                        #endregion
                    }

                    //在书签后面插入图片所在表格信息
                    {
                        // The table and then the bold heading text are inserted at the bookmark
                        // position selected above.
                        bookMarkNavigator.InsertTable(table);
                        ITextRange range5 = bookMarkNavigator.InsertText("图片记录表");
                        range5.CharacterFormat.FontName = "宋体";
                        range5.CharacterFormat.Bold = true;
                        range5.CharacterFormat.FontSize = 22;
                    }

                }
                catch (Exception e)
                {
                    // The failure is written to the console and the loop continues with the next
                    // directory.
                    Console.WriteLine(e.ToString());
                }
            }
        }


        /// <summary>
        /// 设置签名图片
        /// </summary>
        /// <param name="pic2"></param>
        /// <param name="pic3"></param>
        public void SetSignPic(string pic2, string pic3)
        {
            investigatorsSign = pic2;
            investigators2Sign = pic3;
        }

        /// <summary>
        /// 插入报案人签名图片
        /// </summary>
        /// <param name="sign"></param>
        public void AddReportSign(string sign)
        {
            reporterSigns.Add(sign);
        }

        /// <summary>
        /// 插入报案人签名和侦查员签名
        /// </summary>
        private void InsertPic(BookmarksNavigator bookMark, string label, string picPath, bool addNewParagraph)
        {

            // An empty or missing path skips the picture with no error; a null path also returns
            // here because File.Exists(null) is false.
            if (picPath == "" || System.IO.File.Exists(picPath) == false)
            {
                return;
            }


            // InsertSignPic always passes false, so this branch, which builds the picture in a
            // temporary section and removes that section after inserting the paragraph, is not
            // reached from this file.
            if (addNewParagraph)
            {
                bookMark.MoveToBookmark(label, true, true);
                // 添加一个空段落再插入图片
                Section sec = doc.AddSection();
                Paragraph paragraph = sec.AddParagraph();

                Image image = Image.FromFile(picPath);
                DocPicture pic = paragraph.AppendPicture(image);
                pic.TextWrappingStyle = TextWrappingStyle.Inline;
                //设置图片大小
                if (image.Height > 45)
                {
                    // Caps the height at 45 and scales the width by the same factor: a 300×90
                    // image becomes 150×45.
                    pic.Height = 45;
                    pic.Width = (float)(image.Width * 1.0 / (image.Height * 1.0 / pic.Height));
                }

                bookMark.InsertParagraph(paragraph);
                doc.Sections.Remove(sec);
            }
            else
            {
                bookMark.MoveToBookmark(label, true, true);
                // Clears what the bookmark currently encloses before the picture goes in.
                bookMark.DeleteBookmarkContent(false);
                // An empty text range is inserted only to obtain the paragraph at the bookmark,
                // and the picture is appended to that paragraph.
                IParagraphBase para = bookMark.InsertParagraphItem(ParagraphItemType.TextRange);

                Image image = Image.FromFile(picPath);
                DocPicture pic = para.OwnerParagraph.AppendPicture(image);

                //设置图片大小
                if (image.Height > 45)
                {
                    pic.Height = 45;
                    pic.Width = (float)(image.Width * 1.0 / (image.Height * 1.0 / pic.Height));
                }

                // 侦查员的签名可能有三个，需要控制图片大小
                if (label.Contains("police") && pic.Width > 70)
                {
                    pic.Width = 70;
                    pic.Height = (float)(image.Height * 1.0 / (image.Width * 1.0 / pic.Width));
                }
                image.Dispose();
            }
        }

        public void InsertSignPic()
        {
            BookmarksNavigator bookMark = new BookmarksNavigator(doc);

            // Every reporter signature targets the same bookmark, reportSign1, one after another
            // in the order they were added.
            foreach (var item in reporterSigns)
            {
                InsertPic(bookMark, "reportSign1", item.ToString(), false);
            }

            InsertPic(bookMark, "police", investigatorsSign, false);
            InsertPic(bookMark, "police2", investigators2Sign, false);
        }

        /// <summary>
        /// 导出文件检查记录
        /// </summary>
        public void ExportRecord(string samplePath, string exportPath)
        {

            // Loading the template replaces whatever doc held before.
            doc.LoadFromFile(samplePath);


            // 导出附件批次
            ExportListDoc();

            // Runs after the file list is filled, so placeholder text inside those cell values is
            // replaced too; the photo tables and signatures added afterwards are not touched by
            // it, and the boolean result is ignored.
            ExportDoc();

            ExportInspectionPhotos();
            InsertSignPic();

            doc.SaveToFile(exportPath, FileFormat.Docx);
            // Closing ends the export; a later ExportRecord call reloads a template into the same
            // doc instance.
            doc.Close();
        }
    }
}
