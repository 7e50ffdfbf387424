/*
 * Fills an OfficePlugInsCsharpClass record, exports it through the Record.docx template, and reads
 * the saved body back with Open XML. The tests check placeholder replacement, the case row, the
 * file list rows, photo tables, signature pictures, file-name sorting and the export itself. Each
 * test writes into a new GUID-named temp folder, so runs share no files. Picture sizes are read
 * from drawing extents and turned from EMU into points.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace OfficePlugIns.Tests
{
    public class OfficePlugInsTests
    {
        /// <summary>
        /// The template is looked up under Templates beside the test binaries, so it must be copied
        /// there for any test to pass.
        /// </summary>
        static readonly string Template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "Record.docx");

        static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        static string Png(string folder, string name, int width, int height)
        {
            string path = Path.Combine(folder, name);
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                // A new Bitmap is blank; only its pixel size matters to the assertions.
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        static Body Export(OfficePlugInsCsharpClass record, string output = null)
        {
            output = output ?? Path.Combine(NewFolder(), "out.docx");
            record.ExportRecord(Template, output);
            using (WordprocessingDocument document = WordprocessingDocument.Open(output, false))
            {
                // The body is cloned so it can still be read after the using block disposes the
                // package.
                return (Body)document.MainDocumentPart.Document.Body.CloneNode(true);
            }
        }

        static Paragraph Holder(Body body, string bookmark)
        {
            // Casts the bookmark start's parent, so it throws unless the bookmark exists and sits
            // directly in a paragraph.
            return (Paragraph)body.Descendants<BookmarkStart>().First(b => b.Name == bookmark).Parent;
        }

        // 图片宽、高（磅）
        static string[] Sizes(OpenXmlElement element)
        {
            // 12,700 EMU make one point. An extent of 5,080,000 by 635,000 gives "400x50".
            return element.Descendants<DW.Extent>().Select(e => e.Cx / 12700f + "x" + e.Cy / 12700f).ToArray();
        }

        [Fact]
        public void Placeholders_AreReplacedCaseSensitiveWholeWord_NullRemoves()
        {
            OfficePlugInsCsharpClass record = new OfficePlugInsCsharpClass();
            record.Insert_Tqbl_Datas("Record_No", "wrong case");
            record.Insert_Tqbl_Datas("unit", "part of a word");
            record.Insert_Tqbl_Datas("record_No", "2026-0001");
            record.Insert_Tqbl_Datas("unit_Name", null);
            // "Record_No" differs in case and "unit" is only part of "unit_Name", so neither
            // changes the second paragraph. The null value for unit_Name leaves nothing after 单位：.
            Assert.Equal("编号：2026-0001　单位：", Export(record).Elements<Paragraph>().ElementAt(1).InnerText);
        }

        [Fact]
        public void Placeholder_GivenTwice_Throws()
        {
            OfficePlugInsCsharpClass record = new OfficePlugInsCsharpClass();
            record.Insert_Tqbl_Datas("record_No", "1");
            // A key already given is refused with ArgumentException rather than overwritten.
            Assert.Throws<ArgumentException>(() => record.Insert_Tqbl_Datas("record_No", "2"));
        }

        [Fact]
        public void CaseReasonAndTime_FillRowOne_OrAreRemovedWithoutTheCall()
        {
            OfficePlugInsCsharpClass record = new OfficePlugInsCsharpClass();
            record.setCaseReasonAndTime("盗窃案", "2026-12-01 10:00");
            Assert.Equal("案由：盗窃案　提取时间：2026-12-01 10:00", Export(record).Elements<Table>().First().Elements<TableRow>().ElementAt(1).InnerText);
            // Without setCaseReasonAndTime the labels stay but the values after them are removed.
            Assert.Equal("案由：　提取时间：", Export(new OfficePlugInsCsharpClass()).Elements<Table>().First().Elements<TableRow>().ElementAt(1).InnerText);
        }

        [Fact]
        public void FileList_FillsRowsThreeAndFour_SevenValuesInOrder()
        {
            OfficePlugInsCsharpClass record = new OfficePlugInsCsharpClass();
            record.AddFileList("1", "a", "b", "c", "d", "e", "f");
            record.AddFileList("2", "g", "h", "i", "j", "k", "l");
            TableRow[] rows = Export(record).Elements<Table>().First().Elements<TableRow>().ToArray();
            // There are five rows in all. The two entries land in rows 3 and 4, each value in its
            // own cell in argument order.
            Assert.Equal(5, rows.Length);
            Assert.Equal(new[] { "1", "a", "b", "c", "d", "e", "f" }, rows[3].Elements<TableCell>().Select(c => c.InnerText));
            Assert.Equal(new[] { "2", "g", "h", "i", "j", "k", "l" }, rows[4].Elements<TableCell>().Select(c => c.InnerText));
        }

        [Fact]
        public void InspectionPhotos_OneTablePerFolder_PicturesInNumberOrder()
        {
            string first = NewFolder(), second = NewFolder();
            // Text order would put 10 before 2; the sizes checked below prove the numeric order 1,
            // 2, 10.
            Png(first, "10.png", 800, 300);
            Png(first, "2.png", 800, 200);
            Png(first, "1.png", 800, 100);
            Png(second, "1.png", 400, 400);
            OfficePlugInsCsharpClass record = new OfficePlugInsCsharpClass();
            record.AddInspectionPhotos(first);
            record.AddInspectionPhotos(second);
            Body body = Export(record);
            for (int i = 0; i < 2; i++)
            {
                Paragraph title = Holder(body, "picListTitle" + i);
                Assert.Equal("图片记录表", title.InnerText);
                Table table = Assert.IsType<Table>(title.NextSibling());
                // The title paragraph sits at picListTitle plus the zero-based call index. Its
                // table holds 编号, the folder number D01 or D02, 备注 and 物证原始照片.
                Assert.Equal("编号D0" + (i + 1) + "备注物证原始照片", table.InnerText);
            }
            // Every picture comes out 400 points wide with its height in the pixel ratio: 800×300
            // pixels gives 400×150, and 400×400 gives 400×400.
            Assert.Equal(new[] { "400x50", "400x100", "400x150" }, Sizes(Holder(body, "picListTitle0").NextSibling()));
            Assert.Equal(new[] { "400x400" }, Sizes(Holder(body, "picListTitle1").NextSibling()));
        }

        [Fact]
        public void InspectionPhotos_NonImageOrMissingBookmark_NoTable_LaterFoldersKeepNumbers()
        {
            string broken = NewFolder(), good = NewFolder();
            Png(broken, "1.png", 100, 100);
            File.WriteAllText(Path.Combine(broken, "2.txt"), "not an image");
            Png(good, "1.png", 100, 100);
            OfficePlugInsCsharpClass record = new OfficePlugInsCsharpClass();
            record.AddInspectionPhotos(broken);
            record.AddInspectionPhotos(good);
            record.AddInspectionPhotos(good);
            Body body = Export(record);
            // Only two tables remain: the first table checked above and the one under
            // picListTitle1. The broken folder leaves its title followed by a paragraph, and the
            // third call adds no table.
            Assert.Equal(2, body.Elements<Table>().Count());
            Assert.IsType<Paragraph>(Holder(body, "picListTitle0").NextSibling());
            // The failed folder still uses up D01, so the next folder is numbered D02.
            Assert.Contains("D02", Holder(body, "picListTitle1").NextSibling<Table>().InnerText);
        }

        [Fact]
        public void Signatures_ReplaceTheirBookmarks_ScaledTo45High_Investigators70Wide()
        {
            string folder = NewFolder();
            OfficePlugInsCsharpClass record = new OfficePlugInsCsharpClass();
            record.AddReportSign(Png(folder, "reporter.png", 300, 90));
            record.SetSignPic(Png(folder, "police.png", 400, 60), Path.Combine(folder, "missing.png"));
            Body body = Export(record);
            // The reporter's 300×90 image is scaled to 45 high, so it is 300·45/90 = 150 wide.
            Assert.Equal(new[] { "150x45" }, Sizes(Holder(body, "reportSign1")));
            // The investigator's 400×60 image is scaled to 70 wide, so it is 60·70/400 = 10.5
            // high.
            Assert.Equal(new[] { "70x10.5" }, Sizes(Holder(body, "police")));
            // The bookmarked placeholder text is gone, leaving only the label before the picture.
            Assert.Equal("报案人签名：", Holder(body, "reportSign1").InnerText);
            Assert.Equal("侦查员签名：", Holder(body, "police").InnerText);
            // 路径不存在时书签保持原样
            Assert.Equal("侦查员签名：（签名）", Holder(body, "police2").InnerText);
            Assert.Empty(Sizes(Holder(body, "police2")));
        }

        [Fact]
        public void FileNameSort_TakesDigitsAsNumbers_NullFirst()
        {
            string[] names = { "10.jpg", "2.jpg", "1.jpg", null };
            // FileNameSort compares the digits as numbers, so 2 sorts before 10, and puts null
            // ahead of every name.
            Array.Sort(names, new FileNameSort());
            Assert.Equal(new[] { null, "1.jpg", "2.jpg", "10.jpg" }, names);
        }

        [Fact]
        public void ExportRecord_WritesTheFilledTemplate()
        {
            string output = Path.Combine(NewFolder(), "record.docx");
            // With nothing filled in, the file is still written and begins with the template's
            // title paragraph.
            Body body = Export(new OfficePlugInsCsharpClass(), output);
            Assert.True(File.Exists(output));
            Assert.Equal("文件检查记录", body.Elements<Paragraph>().First().InnerText);
        }
    }
}
