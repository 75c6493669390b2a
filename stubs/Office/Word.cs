// Stand-in for Microsoft Word interop (Microsoft.Office.Interop.Word.dll): plain in-memory documents
// of paragraphs (text, one font and an alignment each), tables and bookmarks, typed at a selection.
// Only the members the project calls; enum numbers as in Word. Files: see WordXml.cs (WordprocessingML
// 2003). Visible, WindowState, Quit, PrintOut, pictures and highlighting are only recorded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    #region Enums

    public enum WdWindowState
    {
        wdWindowStateNormal = 0,
        wdWindowStateMaximize = 1,
        wdWindowStateMinimize = 2
    }

    public enum WdGoToItem
    {
        wdGoToBookmark = -1
    }

    public enum WdOpenFormat
    {
        wdOpenFormatAuto = 0
    }

    public enum WdColorIndex
    {
        wdNoHighlight = 0
    }

    public enum WdUnits
    {
        wdCharacter = 1,
        wdCell = 12
    }

    public enum WdMovementType
    {
        wdMove = 0,
        wdExtend = 1
    }

    public enum WdParagraphAlignment
    {
        wdAlignParagraphLeft = 0,
        wdAlignParagraphCenter = 1,
        wdAlignParagraphRight = 2,
        wdAlignParagraphJustify = 3
    }

    public enum WdUnderline
    {
        wdUnderlineNone = 0,
        wdUnderlineSingle = 1
    }

    #endregion

    /// <summary>Word itself; a plain class, so <c>new Application()</c> creates it.</summary>
    public class Application
    {
        internal readonly List<Document> Docs = new List<Document>();
        private string openDirectory;
        private bool quit;
        private int printed;

        public Application()
        {
            Documents = new Documents(this);
        }

        public bool Visible { get; set; }
        public WdWindowState WindowState { get; set; }
        public Documents Documents { get; }
        public Document ActiveDocument { get { return Docs.Last(); } }
        public Selection Selection { get { return ActiveDocument.Selection; } }

        /// <summary>
        /// The folder is only stored here: neither Open nor Add uses it, so a relative FileName
        /// resolves against the process's current directory rather than the folder Word would use
        /// after this call.
        /// </summary>
        public void ChangeFileOpenDirectory(string Path)
        {
            openDirectory = Path;
        }

        /// <summary>
        /// SaveChanges, OriginalFormat and RouteDocument are ignored and every open document is
        /// dropped unsaved, whereas Word saves or prompts according to SaveChanges.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            Docs.Clear();
            quit = true;
        }

        public void PrintOut(ref object Background, ref object Append, ref object Range, ref object OutputFileName,
            ref object From, ref object To, ref object Item, ref object Copies, ref object Pages, ref object PageType,
            ref object PrintToFile, ref object Collate, ref object FileName, ref object ActivePrinterMacGX,
            ref object ManualDuplexPrint, ref object PrintZoomColumn, ref object PrintZoomRow,
            ref object PrintZoomPaperWidth, ref object PrintZoomPaperHeight)
        {
            // Nothing is printed; each call only increments a counter, and all print arguments are
            // ignored.
            printed++;
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class Documents
    {
        private readonly Application application;

        internal Documents(Application application)
        {
            this.application = application;
        }

        public int Count { get { return application.Docs.Count; } }

        /// <summary>A new document, holding a copy of the template file's content when Template names one.</summary>
        public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible)
        {
            // Template is read as a WordprocessingML 2003 file; NewTemplate, DocumentType and
            // Visible are ignored, so asking for a new template still yields a plain document.
            return Opened(new Document(application, Template as string));
        }

        /// <summary>Reads a WordprocessingML 2003 file; the other arguments are not used.</summary>
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            return Opened(new Document(application, (string)FileName));
        }

        private Document Opened(Document document)
        {
            application.Docs.Add(document);
            return document;
        }
    }

    public class Document
    {
        private readonly Application application;
        /// <summary>The body: Paragraph and Table objects in order.</summary>
        internal readonly List<object> Blocks = new List<object>();
        internal readonly List<Bookmark> Marks = new List<Bookmark>();
        internal readonly List<string> Pictures = new List<string>();
        internal readonly Selection Selection;

        internal Document(Application application, string fileName)
        {
            this.application = application;
            if (fileName != null)
                WordXml.Read(this, fileName);
            if (Blocks.Count == 0)
                Blocks.Add(new Paragraph(this, null));
            Selection = new Selection(AllParagraphs(Blocks).First());
        }

        public Paragraphs Paragraphs { get { return new Paragraphs(AllParagraphs(Blocks).ToList()); } }
        public Tables Tables { get { return new Tables(Blocks.OfType<Table>().ToList()); } }
        public Bookmarks Bookmarks { get { return new Bookmarks(this, null); } }
        public object CustomDocumentProperties { get; } = new DocumentProperties();

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            // SaveChanges is ignored and nothing is written, unlike Word, which saves first when
            // told to with wdSaveChanges.
            application.Docs.Remove(this);
        }

        /// <summary>Writes the document as a WordprocessingML 2003 file, whatever FileFormat asks for.</summary>
        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
            ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
            ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks)
        {
            WordXml.Write(this).Save((string)FileName);
        }

        /// <summary>Paragraphs in reading order, those in table cells included.</summary>
        internal static IEnumerable<Paragraph> AllParagraphs(IEnumerable<object> blocks)
        {
            return blocks.SelectMany(b => b is Table table
                ? table.RowList.SelectMany(r => r.CellList).SelectMany(c => AllParagraphs(c.Blocks))
                : new[] { (Paragraph)b });
        }
    }

    public class Paragraph
    {
        internal readonly Document Doc;
        /// <summary>The cell holding the paragraph; null in the body.</summary>
        internal readonly Cell Cell;
        internal string Text = "";
        internal Font FontData = new Font();

        internal Paragraph(Document doc, Cell cell)
        {
            Doc = doc;
            Cell = cell;
        }

        public WdParagraphAlignment Alignment { get; set; }
        public Range Range { get { return new Range(this, 0, Text.Length); } }

        internal List<object> Container { get { return Cell != null ? Cell.Blocks : Doc.Blocks; } }

        /// <summary>An empty paragraph with the same font and alignment.</summary>
        internal Paragraph Copy(Cell cell)
        {
            return new Paragraph(Doc, cell) { FontData = FontData.Copy(), Alignment = Alignment };
        }
    }

    /// <summary>Base of Paragraphs, Tables, Rows and Cells: a list counted and enumerated as Word's collections are.</summary>
    public abstract class Items<T> : IEnumerable
    {
        internal readonly IList<T> List;

        internal Items(IList<T> list)
        {
            List = list;
        }

        public int Count { get { return List.Count; } }

        public IEnumerator GetEnumerator()
        {
            return List.GetEnumerator();
        }
    }

    public class Paragraphs : Items<Paragraph>
    {
        internal Paragraphs(IList<Paragraph> list) : base(list)
        {
        }

        public Paragraph this[int Index] { get { return List[Index - 1]; } }
    }

    public class Font
    {
        public string Name { get; set; } = "Times New Roman";
        public float Size { get; set; } = 12;
        /// <summary>-1 for bold, 0 otherwise, as in Word.</summary>
        public int Bold { get; set; }
        public int Italic { get; set; }
        public WdUnderline Underline { get; set; }

        internal Font Copy()
        {
            return (Font)MemberwiseClone();
        }
    }

    public class ParagraphFormat
    {
        private readonly Paragraph paragraph;

        internal ParagraphFormat(Paragraph paragraph)
        {
            this.paragraph = paragraph;
        }

        public WdParagraphAlignment Alignment
        {
            get { return paragraph.Alignment; }
            set { paragraph.Alignment = value; }
        }
    }

    /// <summary>Characters Start to End of one paragraph, or all paragraphs of a cell or a table.</summary>
    public class Range
    {
        internal readonly Paragraph P;
        private readonly IList<Paragraph> paragraphs;
        private readonly Table table;

        internal Range(Paragraph p, int start, int end)
        {
            P = p;
            paragraphs = new[] { p };
            Start = start;
            End = end;
        }

        internal Range(IList<Paragraph> paragraphs, Table table = null)
        {
            P = paragraphs[0];
            this.paragraphs = paragraphs;
            this.table = table;
            End = P.Text.Length;
        }

        public int Start { get; private set; }
        public int End { get; private set; }

        /// <summary>Paragraphs are joined with "\r", Word's paragraph mark.</summary>
        public string Text
        {
            // A single paragraph's text stops before its paragraph mark, whereas in Word
            // Paragraph.Range.Text ends with "\r" and a cell's range text ends with "\r\a", so
            // comparisons with Word's output must allow for that.
            get { return paragraphs.Count > 1 ? string.Join("\r", paragraphs.Select(p => p.Text)) : P.Text.Substring(Start, Math.Min(End, P.Text.Length) - Start); }
        }

        /// <summary>
        /// The font belongs to the whole paragraph, so setting Bold on a few characters bolds all
        /// of them, unlike Word, which formats only the range.
        /// </summary>
        public Font Font { get { return P.FontData; } }
        public ParagraphFormat ParagraphFormat { get { return new ParagraphFormat(P); } }
        public Paragraphs Paragraphs { get { return new Paragraphs(paragraphs); } }
        /// <summary>
        /// Gives every bookmark that starts in this paragraph, even one lying outside Start to End,
        /// whereas Word gives those within the range.
        /// </summary>
        public Bookmarks Bookmarks { get { return new Bookmarks(P.Doc, P); } }
        /// <summary>
        /// The highlight is only stored on this Range object; it is not shown in Text and not
        /// saved.
        /// </summary>
        public WdColorIndex HighlightColorIndex { get; set; }

        /// <summary>The table the range is, or lies in.</summary>
        public Tables Tables
        {
            get { return new Tables(table != null ? new[] { table } : P.Cell != null ? new[] { P.Cell.Row.Table } : new Table[0]); }
        }

        public void SetRange(int Start, int End)
        {
            // Start and End here are offsets inside the paragraph P, not character positions in
            // the whole document as in Word.
            this.Start = Start;
            this.End = End;
        }
    }

    /// <summary>The insertion point or selected characters Start to End of one paragraph.</summary>
    public class Selection
    {
        /// <summary>
        /// A static string shared by every document in the process, not the system clipboard, and
        /// it holds text only, so Paste drops font and alignment.
        /// </summary>
        private static string clipboard = "";
        private Paragraph p;
        private int start, end;
        private bool wholeStory;

        internal Selection(Paragraph paragraph)
        {
            Select(paragraph, 0, 0);
        }

        public Font Font { get { return p.FontData; } }
        public ParagraphFormat ParagraphFormat { get { return new ParagraphFormat(p); } }
        public Range Range { get { return new Range(p, start, end); } }
        public Bookmarks Bookmarks { get { return Range.Bookmarks; } }
        public Rows Rows { get { return new Rows(new List<Row> { p.Cell.Row }); } }
        public InlineShapes InlineShapes { get { return new InlineShapes(p.Doc); } }

        public string Text
        {
            get { return wholeStory ? string.Join("\r", Document.AllParagraphs(p.Doc.Blocks).Select(x => x.Text)) : Range.Text; }
        }

        public void TypeText(string Text)
        {
            p.Text = p.Text.Remove(start, end - start).Insert(start, Text);
            Select(p, start + Text.Length, start + Text.Length);
        }

        /// <summary>Splits the paragraph at the selection; the new paragraph keeps font and alignment.</summary>
        public void TypeParagraph()
        {
            Paragraph next = p.Copy(p.Cell);
            next.Text = p.Text.Substring(end);
            p.Text = p.Text.Substring(0, start);
            p.Container.Insert(p.Container.IndexOf(p) + 1, next);
            Select(next, 0, 0);
        }

        public void TypeBackspace()
        {
            if (start == end && start > 0)
                start--;
            TypeText("");
        }

        public Range GoTo(ref object What, ref object Which, ref object Count, ref object Name)
        {
            // What, Which and Count are ignored: Name is always looked up as a bookmark, and an
            // unknown name throws InvalidOperationException from First.
            string name = (string)Name;
            Bookmark mark = p.Doc.Marks.First(b => b.Name == name);
            Select(mark.P, mark.Start, mark.End);
            return Range;
        }

        public void WholeStory()
        {
            Select(Document.AllParagraphs(p.Doc.Blocks).First(), 0, 0);
            wholeStory = true;
        }

        public void Copy()
        {
            clipboard = Text;
        }

        public void Paste()
        {
            string[] parts = clipboard.Split('\r');
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0)
                    TypeParagraph();
                TypeText(parts[i]);
            }
        }

        public int MoveRight(ref object Unit, ref object Count, ref object Extend)
        {
            return Move(Unit, Count, Extend, 1);
        }

        public int MoveLeft(ref object Unit, ref object Count, ref object Extend)
        {
            return Move(Unit, Count, Extend, -1);
        }

        /// <summary>
        /// By characters inside the paragraph, or (right only) to the next cell, whose content is then
        /// selected; from the last cell of a table a new row is added first, as in Word.
        /// </summary>
        private int Move(object unit, object count, object extend, int direction)
        {
            int n = count is int c ? c : 1;
            // With wdCell the direction is not used, so MoveLeft by cells also goes to the next
            // cell, whereas Word goes to the previous one.
            if (unit is WdUnits u && u == WdUnits.wdCell)
            {
                for (int i = 0; i < n; i++)
                {
                    Row row = p.Cell.Row;
                    List<Row> rows = row.Table.RowList;
                    int index = row.CellList.IndexOf(p.Cell) + 1;
                    if (index == row.CellList.Count && rows.Last() == row)
                        rows.Add(new Row(row.Table, row.CellList.Count, (Paragraph)row.CellList[0].Blocks[0]));
                    Cell next = index < row.CellList.Count ? row.CellList[index] : rows[rows.IndexOf(row) + 1].CellList[0];
                    Paragraph first = Document.AllParagraphs(next.Blocks).First();
                    Select(first, 0, first.Text.Length);
                }
                return n;
            }
            int length = p.Text.Length;
            if (extend is WdMovementType m && m == WdMovementType.wdExtend)
                Select(p, direction < 0 ? Math.Max(0, start - n) : start, direction > 0 ? Math.Min(length, end + n) : end);
            else
            {
                int at = Math.Max(0, Math.Min(length, (direction > 0 ? end : start) + direction * n));
                Select(p, at, at);
            }
            // Returns the requested count even when the move stopped at the paragraph's edge,
            // whereas Word returns the number of units actually moved.
            return n;
        }

        internal void Select(Paragraph paragraph, int from, int to)
        {
            p = paragraph;
            start = Math.Min(from, p.Text.Length);
            end = Math.Min(to, p.Text.Length);
            wholeStory = false;
        }
    }

    public class Tables : Items<Table>
    {
        internal Tables(IList<Table> list) : base(list)
        {
        }

        public Table this[int Index] { get { return List[Index - 1]; } }

        /// <summary>
        /// A table at the range's paragraph: before it when it is empty, else after it with a new empty
        /// paragraph behind the table. Typing goes on in the first cell.
        /// </summary>
        public Table Add(Range Range, int NumRows, int NumColumns)
        {
            Paragraph at = Range.P;
            List<object> container = at.Container;
            int index = container.IndexOf(at);
            if (at.Text.Length > 0)
                container.Insert(++index, at = at.Copy(at.Cell));
            var table = new Table(at);
            for (int i = 0; i < NumRows; i++)
                table.RowList.Add(new Row(table, NumColumns, at));
            container.Insert(index, table);
            at.Doc.Selection.Select((Paragraph)table.RowList[0].CellList[0].Blocks[0], 0, 0);
            return table;
        }
    }

    public class Table
    {
        internal readonly List<Row> RowList = new List<Row>();
        /// <summary>The paragraph the table stands before.</summary>
        internal Paragraph Anchor;

        internal Table(Paragraph anchor)
        {
            Anchor = anchor;
        }

        public Rows Rows { get { return new Rows(RowList); } }
        public Range Range { get { return new Range(Document.AllParagraphs(new object[] { this }).ToList(), this); } }
    }

    public class Rows : Items<Row>
    {
        internal Rows(List<Row> list) : base(list)
        {
        }

        /// <summary>
        /// Removes the rows (a table left without rows goes too); the selection moves to the next row,
        /// or else to the paragraph after the table.
        /// </summary>
        public void Delete()
        {
            Table table = List[0].Table;
            int index = table.RowList.IndexOf(List[0]);
            table.RowList.RemoveAll(List.Contains);
            if (table.RowList.Count == 0)
                table.Anchor.Container.Remove(table);
            Paragraph next = index < table.RowList.Count
                ? Document.AllParagraphs(table.RowList[index].CellList[0].Blocks).First()
                : table.Anchor;
            table.Anchor.Doc.Selection.Select(next, 0, 0);
        }
    }

    public class Row
    {
        internal readonly Table Table;
        internal readonly List<Cell> CellList = new List<Cell>();

        /// <summary>A row of empty cells formatted like <paramref name="format"/>.</summary>
        internal Row(Table table, int cells, Paragraph format)
        {
            Table = table;
            for (int i = 0; i < cells; i++)
            {
                var cell = new Cell(this);
                cell.Blocks.Add(format.Copy(cell));
                CellList.Add(cell);
            }
        }

        public Cells Cells { get { return new Cells(CellList); } }
    }

    public class Cells : Items<Cell>
    {
        internal Cells(List<Cell> list) : base(list)
        {
        }
    }

    public class Cell
    {
        internal readonly Row Row;
        /// <summary>Paragraphs (and nested tables) of the cell.</summary>
        internal readonly List<object> Blocks = new List<object>();

        internal Cell(Row row)
        {
            Row = row;
        }

        public Range Range { get { return new Range(Document.AllParagraphs(Blocks).ToList()); } }
    }

    /// <summary>Bookmarks of the document, or of one paragraph; adding always adds to the document.</summary>
    public class Bookmarks : IEnumerable
    {
        private readonly Document doc;
        private readonly Paragraph only;

        internal Bookmarks(Document doc, Paragraph only)
        {
            this.doc = doc;
            this.only = only;
        }

        private List<Bookmark> Items { get { return doc.Marks.Where(b => only == null || b.P == only).ToList(); } }

        public int Count { get { return Items.Count; } }

        /// <summary>Marks the range (the selection when Range is missing); a bookmark of the same name is replaced.</summary>
        public Bookmark Add(string Name, ref object Range)
        {
            Range range = Range as Range ?? doc.Selection.Range;
            // Names are not checked, unlike Word, which rejects a bookmark name that contains
            // spaces or starts with a digit.
            doc.Marks.RemoveAll(b => b.Name == Name);
            var mark = new Bookmark(Name, range.P, range.Start, range.End);
            doc.Marks.Add(mark);
            return mark;
        }

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }

    public class Bookmark
    {
        internal readonly Paragraph P;
        internal readonly int Start, End;

        internal Bookmark(string name, Paragraph p, int start, int end)
        {
            Name = name;
            P = p;
            Start = start;
            End = end;
        }

        public string Name { get; }
    }

    /// <summary>Pictures are only recorded (by file name); they are not written to the file.</summary>
    public class InlineShapes
    {
        private readonly Document doc;

        internal InlineShapes(Document doc)
        {
            this.doc = doc;
        }

        public void AddPicture(string FileName, ref object LinkToFile, ref object SaveWithDocument, ref object Range)
        {
            // Returns nothing, whereas Word returns the new InlineShape; Range, LinkToFile and
            // SaveWithDocument are ignored.
            doc.Pictures.Add(FileName);
        }
    }
}
