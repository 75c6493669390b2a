// Stand-in for Microsoft Excel interop (Microsoft.Office.Interop.Excel.dll): plain in-memory workbooks
// of worksheets whose cells keep the value and format the code sets and give them back. Only the
// members the project calls; enum numbers as in Excel. Files: see ExcelXml.cs (XML Spreadsheet 2003).
// Visible, Calculation, Quit, pictures and the like are only recorded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    #region Enums

    public enum XlFileFormat
    {
        xlXMLSpreadsheet = 46
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }

    public enum XlCalculation
    {
        xlCalculationManual = -4135
    }

    public enum XlHAlign
    {
        xlHAlignCenter = -4108,
        xlHAlignJustify = -4130,
        xlHAlignLeft = -4131,
        xlHAlignRight = -4152
    }

    public enum XlVAlign
    {
        xlVAlignBottom = -4107,
        xlVAlignCenter = -4108,
        xlVAlignJustify = -4130,
        xlVAlignTop = -4160
    }

    public enum XlBordersIndex
    {
        xlEdgeLeft = 7,
        xlEdgeTop = 8,
        xlEdgeBottom = 9,
        xlEdgeRight = 10
    }

    public enum XlLineStyle
    {
        xlContinuous = 1,
        xlDashDot = 4,
        xlDashDotDot = 5,
        xlSlantDashDot = 13,
        xlDash = -4115,
        xlDot = -4118,
        xlDouble = -4119,
        xlLineStyleNone = -4142
    }

    public enum XlBorderWeight
    {
        xlHairline = 1,
        xlThin = 2,
        xlThick = 4,
        xlMedium = -4138
    }

    #endregion

    /// <summary>Excel itself; a plain class, so <c>new Application()</c> creates it.</summary>
    public class Application
    {
        private bool quit;

        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public bool Visible { get; set; }
        public XlCalculation Calculation { get; set; }
        public bool CalculateBeforeSave { get; set; }
        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook { get { return Workbooks.Books.LastOrDefault(); } }
        public Sheets Worksheets { get { return ActiveWorkbook.Worksheets; } }

        /// <summary>
        /// Only records the call, where Excel itself closes the application.
        /// </summary>
        public void Quit()
        {
            quit = true;
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class Workbooks : IEnumerable
    {
        internal readonly List<Workbook> Books = new List<Workbook>();
        private readonly Application application;

        internal Workbooks(Application application)
        {
            this.application = application;
        }

        public int Count { get { return Books.Count; } }

        /// <summary>A new workbook with one empty sheet.</summary>
        public Workbook Add()
        {
            var book = new Workbook(this);
            book.Worksheets.Add();
            Books.Add(book);
            return book;
        }

        /// <summary>Reads an XML Spreadsheet 2003 file (whatever its extension); the other arguments are not used.</summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null,
            object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null,
            object Origin = null, object Delimiter = null, object Editable = null, object Notify = null,
            object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            var book = new Workbook(this);
            // A file in any other format, such as .xlsx, fails here with an XML error, where Excel
            // opens it.
            ExcelXml.Read(book, XDocument.Load(Filename));
            Books.Add(book);
            return book;
        }

        public void Close()
        {
            // Drops every workbook without saving or asking, unlike Excel, which asks about
            // unsaved changes.
            Books.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return Books.GetEnumerator();
        }
    }

    public class Workbook
    {
        private readonly Workbooks owner;

        /// <summary>The file the workbook was read from, written back unchanged until the code changes the workbook.</summary>
        internal XDocument Source;

        internal Workbook(Workbooks owner)
        {
            this.owner = owner;
            Worksheets = new Sheets(this);
        }

        public Sheets Worksheets { get; }
        public bool PrecisionAsDisplayed { get; set; }

        /// <summary>Writes the workbook as an XML Spreadsheet 2003 file, whatever FileFormat asks for.</summary>
        public void SaveAs(object Filename, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange,
            object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null,
            object Local = null)
        {
            (Source ?? ExcelXml.Write(this)).Save((string)Filename);
        }

        public void Close(object SaveChanges = null)
        {
            // SaveChanges is ignored and nothing is saved, unlike Excel when SaveChanges is true.
            owner.Books.Remove(this);
        }
    }

    public class Sheets : IEnumerable
    {
        internal readonly List<Worksheet> List = new List<Worksheet>();
        internal readonly Workbook Book;

        internal Sheets(Workbook book)
        {
            Book = book;
        }

        public int Count { get { return List.Count; } }

        /// <summary>By number (from 1) or by name.</summary>
        public object this[object Index]
        {
            // Names must match in case, and a missing name throws InvalidOperationException, where
            // Excel ignores case in sheet names.
            get { return Index is string name ? List.First(s => s.Name == name) : List[Convert.ToInt32(Index) - 1]; }
        }

        /// <summary>A new sheet before <paramref name="Before"/>, after <paramref name="After"/>, or else first.</summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            var sheet = new Worksheet(Book, "Sheet" + (List.Count + 1));
            int index = After is Worksheet after ? List.IndexOf(after) + 1 : Before is Worksheet before ? List.IndexOf(before) : 0;
            List.Insert(index, sheet);
            Book.Source = null;
            return sheet;
        }

        public IEnumerator GetEnumerator()
        {
            return List.GetEnumerator();
        }
    }

    public class Worksheet
    {
        internal const int MaxRows = 1048576, MaxColumns = 16384;
        /// <summary>
        /// A fixed ratio, where in Excel it follows the workbook's standard font, as the default
        /// row height and column width also do.
        /// </summary>
        internal const double DefaultRowHeight = 15, DefaultColumnWidth = 8.43, PointsPerCharacter = 48 / 8.43;

        internal readonly Workbook Book;
        /// <summary>Value ("Data") and format of each used cell, keyed "Element:Attribute" as in an XML Spreadsheet style.</summary>
        internal readonly Dictionary<(int Row, int Column), Dictionary<string, object>> CellData = new Dictionary<(int, int), Dictionary<string, object>>();
        internal readonly Dictionary<int, double> RowHeights = new Dictionary<int, double>();
        internal readonly Dictionary<int, double> ColumnWidths = new Dictionary<int, double>();
        internal readonly List<Range> Merged = new List<Range>();
        private string name;

        internal Worksheet(Workbook book, string name)
        {
            Book = book;
            this.name = name;
            Shapes = new Shapes();
        }

        public string Name
        {
            get { return name; }
            // Any name is accepted, where Excel rejects a name that is empty, over 31 characters
            // or already used in the workbook.
            set { name = value; Book.Source = null; }
        }

        public Range Cells { get { return new Range(this, 1, 1, MaxRows, MaxColumns); } }
        public Range Rows { get { return new Range(this, 1, 1, MaxRows, MaxColumns, true); } }
        public Shapes Shapes { get; }

        /// <summary>The area spanning both corners, each a Range or an address such as "A1" or "A1:B2".</summary>
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            Range a = Cell1 as Range ?? Address((string)Cell1), b = Cell2 == null ? a : Cell2 as Range ?? Address((string)Cell2);
            return new Range(this, Math.Min(a.Row1, b.Row1), Math.Min(a.Column1, b.Column1), Math.Max(a.Row2, b.Row2), Math.Max(a.Column2, b.Column2));
        }

        private Range Address(string address)
        {
            // Only cell addresses work: a defined name or a whole column such as "A:A" throws
            // FormatException here, where Excel accepts both.
            var corners = address.Split(':').Select(part =>
            {
                string letters = new string(part.Where(char.IsLetter).ToArray()).ToUpperInvariant();
                return (Row: int.Parse(new string(part.Where(char.IsDigit).ToArray())), Column: letters.Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1));
            }).ToList();
            return new Range(this, corners[0].Row, corners[0].Column, corners.Last().Row, corners.Last().Column);
        }

        internal double RowHeight(int row)
        {
            return RowHeights.TryGetValue(row, out double height) ? height : DefaultRowHeight;
        }

        internal double ColumnWidth(int column)
        {
            return ColumnWidths.TryGetValue(column, out double width) ? width : DefaultColumnWidth;
        }
    }

    /// <summary>
    /// A rectangle of cells. Setting a property sets it on every cell of the rectangle; reading gives
    /// the top left cell's.
    /// </summary>
    public class Range
    {
        internal readonly Worksheet Sheet;
        internal readonly int Row1, Column1, Row2, Column2;
        private readonly bool rows;

        internal Range(Worksheet sheet, int row1, int column1, int row2, int column2, bool rows = false)
        {
            Sheet = sheet;
            Row1 = row1;
            Column1 = column1;
            Row2 = row2;
            Column2 = column2;
            this.rows = rows;
        }

        /// <summary>
        /// [row, column] from the top left corner (counting from 1); a single index gives the n-th row of
        /// Rows, otherwise the n-th cell counted along the rows.
        /// </summary>
        public object this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                int index = Convert.ToInt32(RowIndex) - 1, width = Column2 - Column1 + 1;
                if (ColumnIndex != null)
                    return new Range(Sheet, Row1 + index, Column1 + Convert.ToInt32(ColumnIndex) - 1, Row1 + index, Column1 + Convert.ToInt32(ColumnIndex) - 1);
                if (rows)
                    return new Range(Sheet, Row1 + index, Column1, Row1 + index, Column2);
                return new Range(Sheet, Row1 + index / width, Column1 + index % width, Row1 + index / width, Column1 + index % width);
            }
        }

        public Range Cells { get { return new Range(Sheet, Row1, Column1, Row2, Column2); } }

        /// <summary>
        /// Reading several cells gives one value where Excel gives a two-dimensional array, and an
        /// array set here is stored whole in each cell rather than spread over the cells.
        /// </summary>
        public object Value { get { return Get("Data"); } set { Set("Data", value); } }

        public void set_Value(object RangeValueDataType, object value)
        {
            Value = value;
        }

        public object NumberFormat { get { return Get("NumberFormat:Format"); } set { Set("NumberFormat:Format", value); } }
        public object HorizontalAlignment { get { return Get("Alignment:Horizontal"); } set { Set("Alignment:Horizontal", value); } }
        public object VerticalAlignment { get { return Get("Alignment:Vertical"); } set { Set("Alignment:Vertical", value); } }
        public object WrapText { get { return Get("Alignment:WrapText"); } set { Set("Alignment:WrapText", value); } }
        public Font Font { get { return new Font(this); } }
        public Interior Interior { get { return new Interior(this); } }
        public Borders Borders { get { return new Borders(this); } }

        /// <summary>In characters, as in Excel.</summary>
        public object ColumnWidth
        {
            get { return Sheet.ColumnWidth(Column1); }
            // No range check here, where Excel rejects a width outside 0 to 255 characters.
            set { for (int c = Column1; c <= Column2; c++) Sheet.ColumnWidths[c] = Convert.ToDouble(value); Sheet.Book.Source = null; }
        }

        /// <summary>In points, as in Excel.</summary>
        public object RowHeight
        {
            get { return Sheet.RowHeight(Row1); }
            // No range check here, where Excel rejects a height outside 0 to 409 points.
            set { for (int r = Row1; r <= Row2; r++) Sheet.RowHeights[r] = Convert.ToDouble(value); Sheet.Book.Source = null; }
        }

        /// <summary>Points from the sheet's left edge (a column is taken as 48 points per 8.43 characters).</summary>
        public object Left { get { return Enumerable.Range(1, Column1 - 1).Sum(c => Sheet.ColumnWidth(c) * Worksheet.PointsPerCharacter); } }
        public object Top { get { return Enumerable.Range(1, Row1 - 1).Sum(r => Sheet.RowHeight(r)); } }

        public void Merge(object Across = null)
        {
            // Across is ignored, where Excel with Across true merges each row on its own; every
            // cell keeps its value here, where Excel keeps only the top left one.
            if (Row2 > Row1 || Column2 > Column1)
                Sheet.Merged.Add(this);
            Sheet.Book.Source = null;
        }

        internal object Get(string key)
        {
            // A format never set reads as null, where Excel gives the actual setting, such as the
            // standard font and size.
            return Sheet.CellData.TryGetValue((Row1, Column1), out var data) && data.TryGetValue(key, out object value) ? value : null;
        }

        internal void Set(string key, object value)
        {
            for (int r = Row1; r <= Row2; r++)
                for (int c = Column1; c <= Column2; c++)
                {
                    if (!Sheet.CellData.TryGetValue((r, c), out var data))
                        Sheet.CellData[(r, c)] = data = new Dictionary<string, object>();
                    data[key] = value;
                }
            Sheet.Book.Source = null;
        }
    }

    public class Font
    {
        private readonly Range range;

        internal Font(Range range)
        {
            this.range = range;
        }

        public object Color { get { return range.Get("Font:Color"); } set { range.Set("Font:Color", value); } }
        public object Name { get { return range.Get("Font:FontName"); } set { range.Set("Font:FontName", value); } }
        public object Bold { get { return range.Get("Font:Bold"); } set { range.Set("Font:Bold", value); } }
        public object Size { get { return range.Get("Font:Size"); } set { range.Set("Font:Size", value); } }
        public object Underline { get { return range.Get("Font:Underline"); } set { range.Set("Font:Underline", value); } }
        public object Italic { get { return range.Get("Font:Italic"); } set { range.Set("Font:Italic", value); } }
    }

    public class Interior
    {
        private readonly Range range;

        internal Interior(Range range)
        {
            this.range = range;
        }

        /// <summary>A colour fills the cell solidly.</summary>
        public object Color
        {
            get { return range.Get("Interior:Color"); }
            set { range.Set("Interior:Color", value); range.Set("Interior:Pattern", "Solid"); }
        }
    }

    public class Borders
    {
        private readonly Range range;

        internal Borders(Range range)
        {
            this.range = range;
        }

        public Border this[XlBordersIndex Index] { get { return new Border(range, "Border." + Index.ToString().Substring("xlEdge".Length) + ":"); } }
    }

    public class Border
    {
        private readonly Range range;
        private readonly string prefix;

        internal Border(Range range, string prefix)
        {
            this.range = range;
            this.prefix = prefix;
        }

        public object Weight { get { return range.Get(prefix + "Weight"); } set { range.Set(prefix + "Weight", value); } }
        public object LineStyle { get { return range.Get(prefix + "LineStyle"); } set { range.Set(prefix + "LineStyle", value); } }
    }

    /// <summary>Pictures are only recorded (file and place); they are not written to the file.</summary>
    public class Shapes
    {
        private readonly List<object[]> pictures = new List<object[]>();

        /// <summary>
        /// Returns the recorded values rather than a Shape, and does not check that the file
        /// exists, unlike Excel.
        /// </summary>
        public object AddPicture(string Filename, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height)
        {
            var picture = new object[] { Filename, Left, Top, Width, Height };
            pictures.Add(picture);
            return picture;
        }
    }
}
