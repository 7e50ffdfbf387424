// Stand-in for the Spire.Doc library, which no registry here serves: only the members that
// OfficePlugIns calls, doing the work on .docx files with DocumentFormat.OpenXml.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Spire.Doc.Documents;
using Spire.Doc.Fields;
using Spire.Doc.Formatting;
using Spire.Doc.Interface;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Spire.Doc
{
    public enum FileFormat { Docx }

    public class Document
    {
        internal WordprocessingDocument Package;
        internal uint PictureCount;

        internal W.Body Body => Package.MainDocumentPart.Document.Body;

        public List<Section> Sections { get; } = new List<Section>();

        /// <summary>Opens a copy of the file in memory; the file itself stays unchanged.</summary>
        public void LoadFromFile(string fileName)
        {
            MemoryStream stream = new MemoryStream();
            byte[] bytes = File.ReadAllBytes(fileName);
            stream.Write(bytes, 0, bytes.Length);
            Package = WordprocessingDocument.Open(stream, true);
            Sections.Add(new Section(this, Body));
        }

        /// <summary>A new empty section, kept apart from the body until it is removed.</summary>
        public Section AddSection()
        {
            // Spire.Doc appends the new section to the document, so what is added to it gets
            // saved; here it is saved only if its content is moved into the body, as
            // InsertParagraph does.
            Section section = new Section(this, new W.Body());
            Sections.Add(section);
            return section;
        }

        public void SaveToFile(string fileName, FileFormat fileFormat)
        {
            // Word needs a paragraph in every cell.
            foreach (W.TableCell cell in Body.Descendants<W.TableCell>())
            {
                if (!cell.Elements<W.Paragraph>().Any())
                {
                    cell.AppendChild(new W.Paragraph());
                }
            }
            Package.Save();
            Package.Clone(fileName).Dispose();
        }

        public void Close()
        {
            Package.Dispose();
        }

        /// <summary>
        /// Replaces every match inside one text run of the body, tables included; a whole word has no
        /// letter, digit or underscore touching it. Returns the number of matches.
        /// </summary>
        public int Replace(string matchString, string newValue, bool caseSensitive, bool wholeWord)
        {
            string edge = wholeWord ? @"(?<!\w)" + Regex.Escape(matchString) + @"(?!\w)" : Regex.Escape(matchString);
            Regex regex = new Regex(edge, caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
            int count = 0;
            foreach (W.Text text in Body.Descendants<W.Text>())
            {
                int before = count;
                string replaced = regex.Replace(text.Text, m => { count++; return newValue; });
                if (count > before)
                {
                    text.Text = replaced;
                    text.Space = SpaceProcessingModeValues.Preserve;
                }
            }
            return count;
        }
    }

    public class Section
    {
        internal Document Doc;
        internal OpenXmlCompositeElement Body;

        internal Section(Document doc, OpenXmlCompositeElement body)
        {
            Doc = doc;
            Body = body;
        }

        public List<Table> Tables => Body.Elements<W.Table>().Select(t => new Table(Doc, t)).ToList();

        public Paragraph AddParagraph()
        {
            return new Paragraph(Doc, Body.AppendChild(new W.Paragraph()));
        }
    }

    public class Table
    {
        internal Document Doc;
        internal W.Table Element;

        internal Table(Document doc, W.Table element)
        {
            Doc = doc;
            Element = element;
        }

        /// <summary>A table not yet placed in the document, as wide as the text.</summary>
        public Table(Document doc, bool showBorder)
        {
            Doc = doc;
            W.TableBorders borders = new W.TableBorders();
            if (showBorder)
            {
                foreach (W.BorderType border in new W.BorderType[] { new W.TopBorder(), new W.LeftBorder(), new W.BottomBorder(), new W.RightBorder(), new W.InsideHorizontalBorder(), new W.InsideVerticalBorder() })
                {
                    border.Val = W.BorderValues.Single;
                    border.Size = 4;
                    borders.Append(border);
                }
            }
            Element = new W.Table(new W.TableProperties(new W.TableWidth { Width = "5000", Type = W.TableWidthUnitValues.Pct }, borders), new W.TableGrid());
        }

        public List<TableRow> Rows => Element.Elements<W.TableRow>().Select(r => new TableRow(Doc, r)).ToList();

        public TableCell this[int row, int column] => Rows[row].Cells[column];

        /// <summary>Rows × columns empty cells in columns of equal width.</summary>
        public void ResetCells(int rowsNum, int columnsNum)
        {
            Element.RemoveAllChildren<W.TableRow>();
            W.TableGrid grid = Element.GetFirstChild<W.TableGrid>();
            grid.RemoveAllChildren();
            for (int c = 0; c < columnsNum; c++)
            {
                grid.Append(new W.GridColumn { Width = (9000 / columnsNum).ToString() });
            }
            for (int r = 0; r < rowsNum; r++)
            {
                Element.Append(new W.TableRow(Enumerable.Range(0, columnsNum).Select(c => new W.TableCell())));
            }
        }

        public void AutoFit(AutoFitBehaviorType behavior)
        {
            W.TableProperties properties = Element.GetFirstChild<W.TableProperties>();
            properties.TableWidth = new W.TableWidth { Width = "0", Type = W.TableWidthUnitValues.Auto };
            properties.TableLayout = new W.TableLayout { Type = W.TableLayoutValues.Autofit };
        }
    }

    public class TableRow
    {
        internal Document Doc;
        internal W.TableRow Element;

        internal TableRow(Document doc, W.TableRow element)
        {
            Doc = doc;
            Element = element;
        }

        public List<TableCell> Cells => Element.Elements<W.TableCell>().Select(c => new TableCell(Doc, c)).ToList();
    }

    public class TableCell
    {
        internal Document Doc;
        internal W.TableCell Element;

        internal TableCell(Document doc, W.TableCell element)
        {
            Doc = doc;
            Element = element;
        }

        static int Span(W.TableCell cell)
        {
            return cell.TableCellProperties?.GridSpan?.Val?.Value ?? 1;
        }

        static void SetSpan(W.TableCell cell, int span)
        {
            (cell.TableCellProperties ??= new W.TableCellProperties()).GridSpan = new W.GridSpan { Val = span };
        }

        public Paragraph AddParagraph()
        {
            return new Paragraph(Doc, Element.AppendChild(new W.Paragraph()));
        }

        public void SetCellWidth(float width, CellWidthType widthType)
        {
            (Element.TableCellProperties ??= new W.TableCellProperties()).TableCellWidth = new W.TableCellWidth { Width = ((int)(width * 20)).ToString(), Type = W.TableWidthUnitValues.Dxa };
        }

        /// <summary>
        /// Replaces the cell by columnNum new empty cells side by side that share its grid columns,
        /// and its row by rowNum such rows. Where the cell spans fewer grid columns than columnNum,
        /// its grid column is split and the cells above and below it span the new ones too.
        /// </summary>
        public void SplitCell(int columnNum, int rowNum)
        {
            W.TableRow row = (W.TableRow)Element.Parent;
            W.Table table = (W.Table)row.Parent;
            int span = Span(Element);
            int start = Element.ElementsBefore().OfType<W.TableCell>().Sum(Span);
            if (span < columnNum)
            {
                int extra = columnNum - span;
                foreach (W.TableRow other in table.Elements<W.TableRow>().Where(r => r != row))
                {
                    int position = 0;
                    W.TableCell over = other.Elements<W.TableCell>().FirstOrDefault(c => (position += Span(c)) > start);
                    if (over != null)
                    {
                        SetSpan(over, Span(over) + extra);
                    }
                }
                W.GridColumn column = table.GetFirstChild<W.TableGrid>().Elements<W.GridColumn>().ElementAt(start);
                int width = int.Parse(column.Width) / (extra + 1);
                column.Width = width.ToString();
                for (int i = 0; i < extra; i++)
                {
                    column.InsertAfterSelf(new W.GridColumn { Width = width.ToString() });
                }
                span = columnNum;
            }
            for (int i = 0; i < columnNum; i++)
            {
                W.TableCell cell = new W.TableCell();
                SetSpan(cell, span / columnNum + (i < span % columnNum ? 1 : 0));
                Element.InsertBeforeSelf(cell);
            }
            Element.Remove();
            for (int i = 1; i < rowNum; i++)
            {
                W.TableRow copy = (W.TableRow)row.CloneNode(true);
                foreach (W.Paragraph paragraph in copy.Descendants<W.Paragraph>().ToList())
                {
                    paragraph.Remove();
                }
                row.InsertAfterSelf(copy);
            }
        }
    }

    public class BookmarksNavigator
    {
        Document doc;
        W.BookmarkStart start;

        public BookmarksNavigator(Document doc)
        {
            this.doc = doc;
        }

        W.Paragraph Holder => start.Ancestors<W.Paragraph>().First();

        /// <summary>Goes to the start of the bookmark, the only place the callers ask for.</summary>
        public void MoveToBookmark(string bookmarkName, bool isStart, bool isAfter)
        {
            // isStart and isAfter are ignored here. In Spire.Doc they choose the bookmark's start
            // or end and which side of it to stand on.
            start = doc.Body.Descendants<W.BookmarkStart>().FirstOrDefault(b => b.Name == bookmarkName)
                ?? throw new ArgumentException("The document has no bookmark " + bookmarkName);
        }

        public ITextRange InsertText(string text)
        {
            TextRange range = (TextRange)InsertParagraphItem(ParagraphItemType.TextRange);
            range.Element.AppendChild(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve });
            return range;
        }

        /// <summary>Places the table right after the paragraph that holds the bookmark.</summary>
        public void InsertTable(Table table)
        {
            Holder.InsertAfterSelf(table.Element);
        }

        /// <summary>Moves the paragraph to right after the one that holds the bookmark.</summary>
        public void InsertParagraph(Paragraph paragraph)
        {
            paragraph.Element.Remove();
            Holder.InsertAfterSelf(paragraph.Element);
        }

        /// <summary>Removes what stands between the bookmark's start and its end in the same paragraph.</summary>
        public void DeleteBookmarkContent(bool saveFormatting)
        {
            foreach (OpenXmlElement element in start.ElementsAfter().TakeWhile(e => !(e is W.BookmarkEnd end && end.Id == start.Id)).ToList())
            {
                element.Remove();
            }
        }

        /// <summary>Places an empty text range right after the bookmark's start.</summary>
        public IParagraphBase InsertParagraphItem(ParagraphItemType type)
        {
            return new TextRange(doc, start.InsertAfterSelf(new W.Run()));
        }
    }
}

namespace Spire.Doc.Documents
{
    public enum AutoFitBehaviorType { AutoFitToContents }
    public enum CellWidthType { Point }
    public enum HorizontalAlignment { Center }
    public enum TextWrappingStyle { Inline }
    public enum ParagraphItemType { TextRange }

    public class Paragraph
    {
        internal Document Doc;
        internal W.Paragraph Element;

        internal Paragraph(Document doc, W.Paragraph element)
        {
            Doc = doc;
            Element = element;
        }

        public ParagraphFormat Format => new ParagraphFormat(Element);

        public TextRange AppendText(string text)
        {
            return new TextRange(Doc, Element.AppendChild(new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve })));
        }

        /// <summary>An inline picture at the image's own size.</summary>
        public DocPicture AppendPicture(System.Drawing.Image image)
        {
            MainDocumentPart main = Doc.Package.MainDocumentPart;
            ImagePart part = main.AddImagePart(ImagePartType.Png);
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                part.FeedData(stream);
            }
            uint id = ++Doc.PictureCount;
            W.Drawing drawing = new W.Drawing(
                "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">"
                + $"<wp:inline><wp:extent cx=\"0\" cy=\"0\"/><wp:docPr id=\"{id}\" name=\"Picture {id}\"/><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">"
                + $"<pic:pic><pic:nvPicPr><pic:cNvPr id=\"{id}\" name=\"Picture {id}\"/><pic:cNvPicPr/></pic:nvPicPr><pic:blipFill><a:blip r:embed=\"{main.GetIdOfPart(part)}\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>"
                + "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"0\" cy=\"0\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr></pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing>");
            Element.AppendChild(new W.Run(drawing));
            DocPicture picture = new DocPicture(drawing);
            picture.Width = image.Width * 72f / image.HorizontalResolution;
            picture.Height = image.Height * 72f / image.VerticalResolution;
            return picture;
        }
    }
}

namespace Spire.Doc.Fields
{
    public class TextRange : ITextRange
    {
        internal Document Doc;
        internal W.Run Element;

        internal TextRange(Document doc, W.Run element)
        {
            Doc = doc;
            Element = element;
        }

        public CharacterFormat CharacterFormat => new CharacterFormat(Element.RunProperties ??= new W.RunProperties());

        public Paragraph OwnerParagraph => new Paragraph(Doc, Element.Ancestors<W.Paragraph>().First());
    }

    /// <summary>An inline picture; Width and Height in points.</summary>
    public class DocPicture
    {
        const float EmuPerPoint = 12700;
        W.Drawing drawing;

        internal DocPicture(W.Drawing drawing)
        {
            this.drawing = drawing;
        }

        DocumentFormat.OpenXml.Drawing.Extents Extents => drawing.Descendants<DocumentFormat.OpenXml.Drawing.Extents>().First();

        public float Width
        {
            get { return drawing.Inline.Extent.Cx / EmuPerPoint; }
            set { drawing.Inline.Extent.Cx = Extents.Cx = (long)(value * EmuPerPoint); }
        }

        public float Height
        {
            get { return drawing.Inline.Extent.Cy / EmuPerPoint; }
            set { drawing.Inline.Extent.Cy = Extents.Cy = (long)(value * EmuPerPoint); }
        }

        /// <summary>Inline is the only style, and every picture here is inline.</summary>
        public TextWrappingStyle TextWrappingStyle { get; set; }
    }
}

namespace Spire.Doc.Formatting
{
    public class CharacterFormat
    {
        W.RunProperties properties;

        internal CharacterFormat(W.RunProperties properties)
        {
            this.properties = properties;
        }

        /// <summary>
        /// FontName, FontSize and Bold can only be set in this stub, while Spire.Doc also lets them
        /// be read.
        /// </summary>
        public string FontName
        {
            set { properties.RunFonts = new W.RunFonts { Ascii = value, HighAnsi = value, EastAsia = value }; }
        }

        public float FontSize
        {
            set { properties.FontSize = new W.FontSize { Val = ((int)(value * 2)).ToString() }; }
        }

        public bool Bold
        {
            set { properties.Bold = value ? new W.Bold() : null; }
        }
    }

    public class ParagraphFormat
    {
        W.Paragraph paragraph;

        internal ParagraphFormat(W.Paragraph paragraph)
        {
            this.paragraph = paragraph;
        }

        public HorizontalAlignment HorizontalAlignment
        {
            set { (paragraph.ParagraphProperties ??= new W.ParagraphProperties()).Justification = new W.Justification { Val = new W.JustificationValues(value.ToString().ToLower()) }; }
        }
    }
}

namespace Spire.Doc.Interface
{
    public interface IParagraphBase
    {
        Paragraph OwnerParagraph { get; }
    }

    public interface ITextRange : IParagraphBase
    {
        CharacterFormat CharacterFormat { get; }
    }
}
