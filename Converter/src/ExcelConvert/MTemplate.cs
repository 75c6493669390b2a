/*
 * Builds an in-memory template of an Excel workbook. Excel first re-saves the workbook as Excel
 * 2003 XML Spreadsheet, and that XML is then walked into styles and per-sheet models holding
 * cells, sizes, formulas and conditional formats; the template can be written back out as an XML
 * tree. ParseFromExcelFile and ParseFromXElement both lead into parseFromXElement, which reads
 * external book links, then styles, then every sheet name, and only then converts each sheet,
 * because cell conversion and formula rewriting look up the styles and names already collected on
 * the template. Formula references to other books or sheets are replaced by braced source GUIDs
 * registered through FindOrCreateSource, and cell addresses found by an optional parse file's
 * state machine are shifted to zero-based numbers. One static lock serialises parsing, Word import
 * and checksum reading, and also guards the static list of editable style prefixes that parsing
 * stores for cell conversion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Converter.Service;
using Contracts;
using Excel = Microsoft.Office.Interop.Excel;
using Shared.Base;
using Shared.Utils;
using WW = WordWork;
using Converter.Support;

namespace Converter.ExcelConvert
{
    // класс для представления компьютерной модели 
    public class MTemplate : BasePropertyChanged, IToXElement, IDisposable
    {
        /// <summary>
        /// Namespaces of the Excel 2003 XML Spreadsheet format: SPREADSHEET_NS qualifies workbook
        /// elements and their ss: attributes, HTML40_NS the font attributes inside rich cell text,
        /// and EXCEL_NS workbook-level elements such as SupBook and ConditionalFormatting.
        /// </summary>
        public const string SPREADSHEET_NS = "urn:schemas-microsoft-com:office:spreadsheet";
        public const string HTML40_NS = "http://www.w3.org/TR/REC-html40";
        public const string EXCEL_NS = "urn:schemas-microsoft-com:office:excel";

        private string _downloadFileName;
        private ObservableCollection<Source> _sources;
        private SendingData _sendingData;
        private Models _models;
        private Properties _properties;
        private Period _period;

        public string DownloadFileName { 
            get {return _downloadFileName;}
            set{_downloadFileName = value;RaisePropertyChanged("DownloadFileName");}
        }
        // список внешних ресурсов, используемых в компьютерной модели
        public ObservableCollection<Source> Sources
        {
            get { return _sources; }
            set { _sources = value; RaisePropertyChanged("Sources"); }
        }

        // данные для отправки компьютерной модели на сервер
        public SendingData SendingData { 
            get { return _sendingData; }
            set { _sendingData = value; RaisePropertyChanged("SendingData"); }
        }

        // список стилей, которые используются в оформлении компьютерной модели
        public List<ExStyle> Styles { get; set; }

        // список моделей на разных листах одной книги Excel
        public Models Models{ 
            get { return _models; }
            set { _models = value; RaisePropertyChanged("Models"); }
       }

       public Properties Properties
       {
           get { return _properties; }
           set { _properties = value; RaisePropertyChanged("Properties"); }
       }


       public Period Period
       {
           get { return _period; }
           set { _period = value; RaisePropertyChanged("Period"); }
       }

        /// <summary>
        /// Filled only by parsing. supBookList stays null when the workbook lists no external
        /// books. workSheetNames holds every sheet name in document order so getFormula can
        /// recognise same-book sheet references.
        /// </summary>
        internal List<SupBook> supBookList { get; set; }
        internal List<string> workSheetNames { get; set; }

        /// <summary>
        /// Добавить ресурс, если его нет, и возвратить его id
        /// </summary>
        /// <param name="excelExtSource"></param>
        /// <param name="root"></param>
        /// <returns></returns>
        public Guid FindOrCreateSource(string excelExtSource, XElement root)
        {
            // Each existing source is asked to match the reference against the parsed workbook
            // root; the first non-null match wins and its ID is returned, so no new source is
            // created for it.
            if (Sources != null)
            {
                foreach (Source source in Sources)
                {
                    var sheetName = source.Find(excelExtSource, root);
                    if (sheetName != null)
                        return sheetName.ID;
                }
            }
            // When nothing matches, the collection is created on first use and a new source built
            // from the reference text is appended; its ID comes back through the out parameter and
            // is returned to the caller, which puts it into the formula.
            if (Sources == null)
                Sources = new ObservableCollection<Source>();
            Guid resGuid = Guid.Empty;
            Source newSource = Source.FromExcelSource(excelExtSource, out resGuid);
            Sources.Add(newSource);
            return resGuid;
        }

        /// <summary>
        /// Формат xml-файла модели
        /// 1. Sources - список источников-файлов для этой модели
        /// Root2010.1.dtd
        /// </summary>
        /// <returns></returns>
        public XElement ToXElement()
        {
            // Children are appended in a fixed order: Sources, SendingData, Styles, a Properties
            // element holding an empty Year, then the Properties, Period and Models elements. Each
            // optional part is omitted when its property is null, while the empty-Year element is
            // written every time.
            XElement root = new XElement("Root");

            if (Sources != null)
            {
                var sources = new XElement("Sources");
                foreach (Source source in Sources)
                    sources.Add(source.ToXElement());
                root.Add(sources);
            }

            if (SendingData != null)
                root.Add(SendingData.ToXElement());

            if (Styles != null)
            {
                var styles = new XElement("Styles");
                foreach (ExStyle style in Styles)
                    styles.Add(style.ToXElement());
                root.Add(styles);
            }

            var properties = new XElement("Properties");
            properties.Add(new XElement("Year", ""));
            root.Add(properties);

            if (Properties != null)
                root.Add(Properties.ToXElement());

            if (Period != null)
                root.Add(Period.ToXElement());

            if (Models != null)
                root.Add(Models.ToXElement());

            return root;
        }

        /// <summary>
        /// Every lookup in the Excel XML goes through this, because its elements and attributes are
        /// namespace-qualified and plain local names would not match them.
        /// </summary>
        private static XName GetXName(string localName, string nameSpace)
        {
            return XName.Get(localName, nameSpace);
        }

        /// <summary>
        /// Shared by all static entry points. It serialises Excel and Word automation and protects
        /// __noReadonlyStyleList, which parseFromXElement writes and getMTemplateCell reads during
        /// the same locked call.
        /// </summary>
        private static object __locker = new object();

        // перечень стилей ячеек, которые не заменяются на редактирование
        private static IEnumerable<string> __noReadonlyStyleList = null;

        /// <summary>
        /// кросснутие из Excel-файла для получения списка стилей
        /// </summary>
        /// <param name="excelFileName"></param>
        /// <returns></returns>
        public static MTemplate ParseFromExcelFile(string excelFileName, IEnumerable<string> noReadonlyStyleList, string cellParseXmlFileName, bool isRemoveXmlFile = true)
        {
            // The whole conversion runs under the lock, so a second caller waits while Excel
            // re-saves the workbook and the XML is parsed.
            lock (__locker)
            {
                // создать временный файл с данными xml-документа, далее открывать его 
                string xmlFileName = saveExcelFileAsXml(excelFileName);

                // загрузить данные из xml-файла
                XElement root = null;
                // The file is read as UTF-8 text and parsed in one go; a parse error propagates
                // from here before the deletion step below is reached.
                using (var fileStream = File.OpenRead(xmlFileName))
                using (var reader = new StreamReader(fileStream, Encoding.UTF8))
                    root = XElement.Parse(reader.ReadToEnd());
                // конвертирование xml - > MTemplate
                var result = parseFromXElement(noReadonlyStyleList, cellParseXmlFileName, root);
                // Deletion failures are swallowed so that a locked or already removed file never
                // fails an otherwise finished parse; passing false keeps the XML file next to the
                // workbook.
                if (isRemoveXmlFile)
                {
                    try
                    {
                        if (File.Exists(xmlFileName))
                            File.Delete(xmlFileName);
                    }
                    catch
                    {
                        // не удалять. для отладки
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Entry point for a caller that already holds the Excel 2003 XML root; it takes the same
        /// lock because parseFromXElement rewrites the shared static style list.
        /// </summary>
        public static MTemplate ParseFromXElement(IEnumerable<string> noReadonlyStyleList, string cellParseXmlFileName, XElement root)
        {
            lock (__locker)
            {
                return parseFromXElement(noReadonlyStyleList, cellParseXmlFileName, root);
            }
        }
        /// <summary>
        /// конвертирование xml - > MTemplate
        /// </summary>
        /// <param name="noReadonlyStyleList">»мя файла ресурса с перечнем стилей €чеек, которые не заменяютс€ на редактирование</param>
        /// <param name="cellParseXmlFileName">»м§ файла ресурса, в котором определен синтаксис match'а 2-х €чеек дл§ формата ¬ыплаты</param>
        /// <param name="root">документ в формате Excel-2003-XML</param>
        /// <returns></returns>
        private static MTemplate parseFromXElement(IEnumerable<string> noReadonlyStyleList, string cellParseXmlFileName, XElement root)
        {
            // Stored statically rather than passed down because getMTemplateCell reads it several
            // calls deeper; the lock held by both public callers keeps one parse from replacing it
            // during another.
            __noReadonlyStyleList = noReadonlyStyleList;
            // создать результирующий объект
            MTemplate res = new MTemplate();

            // кросснутие источников (supportBooks)
            var excelWorkbook = root.Element(GetXName("ExcelWorkbook", EXCEL_NS));
            // SupBook entries are the workbook's external book links. The ExcelWorkbook element
            // must be present, because its result is used here without a null check.
            if (excelWorkbook.Elements(GetXName("SupBook", EXCEL_NS)).Any())
            {
                res.supBookList = new List<SupBook>();
                foreach (XElement supBookElement in excelWorkbook.Elements(GetXName("SupBook", EXCEL_NS)))
                    res.supBookList.Add(SupBook.Parse(supBookElement));
            }

            // кросснутие стилей
            convertStyles(root.Element(GetXName("Styles", SPREADSHEET_NS)), res);

            // кросснутие данных, по всем листам получаем данные о моделях
            if (root.Elements(GetXName("Worksheet", SPREADSHEET_NS)).Any())
            {
                // All sheet names are collected in a first pass, before any sheet is converted,
                // because a formula on an early sheet may refer to a later one and getFormula
                // matches against this full list.
                res.workSheetNames = new List<string>();
                foreach (XElement workSheet in root.Elements(GetXName("Worksheet", SPREADSHEET_NS)))
                    res.workSheetNames.Add(workSheet.Attribute(GetXName("Name", SPREADSHEET_NS)).Value);

                res.Models = new Models();
                res.Models.ModelList = new ObservableCollection<Model>();
                // Second pass: one Model per worksheet, in document order. Table sizes are read
                // first because convertWorkSheet uses DefaultRowHeight and column widths from
                // TableInfo, and conditional formatting runs last because single-cell conditions
                // look up the cells just converted.
                foreach (XElement workSheet in root.Elements(GetXName("Worksheet", SPREADSHEET_NS)))
                {
                    Model model = new Model();
                    //информаци€ о размерности на листе
                    model.TableInfo = getTableInfo(workSheet);
                    // Cell conversion relies on res.Styles and res.workSheetNames being filled
                    // already, and it may add entries to res.Sources while rewriting formulas.
                    convertWorkSheet(workSheet, model, res, root, cellParseXmlFileName);
                    convertConditionalFormatting(workSheet, model, res, cellParseXmlFileName);
                    res.Models.ModelList.Add(model);
                }
            }
            return res;
        }
        /// <summary>
        /// Reads the size attributes of the Table element, which must exist; absent attributes
        /// leave the TableInfo defaults. Widths and heights are parsed with the invariant culture,
        /// so "8.43" reads the same under any locale. Column Index values are kept one-based, as
        /// they appear in the file, before FixColumns post-processes the list.
        /// </summary>
        private static TableInfo getTableInfo(XElement e) 
        {
            TableInfo tableInfo = new TableInfo();
            XElement table = e.Element(GetXName("Table", SPREADSHEET_NS));
            if (table.Attribute(GetXName("ExpandedColumnCount", SPREADSHEET_NS))!= null)
                tableInfo.ExpandedColumnCount = int.Parse( table.Attribute(GetXName("ExpandedColumnCount", SPREADSHEET_NS)).Value);
            if (table.Attribute(GetXName("ExpandedRowCount", SPREADSHEET_NS)) != null)
                tableInfo.ExpandedRowCount = int.Parse(table.Attribute(GetXName("ExpandedRowCount", SPREADSHEET_NS)).Value);
            if (table.Attribute(GetXName("DefaultColumnWidth", SPREADSHEET_NS)) != null)
                tableInfo.DefaultColumnWidth = double.Parse(table.Attribute(GetXName("DefaultColumnWidth", SPREADSHEET_NS)).Value, CultureInfo.InvariantCulture);
            if (table.Attribute(GetXName("DefaultRowHeight", SPREADSHEET_NS)) != null)
                tableInfo.DefaultRowHeight = double.Parse(table.Attribute(GetXName("DefaultRowHeight", SPREADSHEET_NS)).Value, CultureInfo.InvariantCulture);
            if (table.Elements(GetXName("Column", SPREADSHEET_NS)).Any())
            {
                tableInfo.Columns = new List<Column>();
                foreach (XElement column in table.Elements(GetXName("Column", SPREADSHEET_NS)))
                {
                    // Each Column element becomes one entry even when it has no attributes, so the
                    // list has one entry per Column element in the file.
                    Column col = new Column();
                    if (column.Attribute(GetXName("Index", SPREADSHEET_NS)) != null)
                        col.Index = int.Parse(column.Attribute(GetXName("Index", SPREADSHEET_NS)).Value);
                    if (column.Attribute(GetXName("Width", SPREADSHEET_NS)) != null)
                        col.Width = double.Parse(column.Attribute(GetXName("Width", SPREADSHEET_NS)).Value, CultureInfo.InvariantCulture);
                    if (column.Attribute(GetXName("Span", SPREADSHEET_NS)) != null)
                        col.Span = int.Parse(column.Attribute(GetXName("Span", SPREADSHEET_NS)).Value);

                    tableInfo.Columns.Add(col);
                }
            }
            tableInfo.FixColumns();
            return tableInfo;
        }
        /// <summary>
        /// Конвертация списка стилей
        /// </summary>
        /// <param name="styles"></param>
        /// <returns></returns>
        private static void convertStyles(XElement styles, MTemplate res)
        {
            // A workbook without a Styles element leaves res.Styles null. Otherwise every Style
            // child becomes one ExStyle in file order, and getMTemplateCell later searches this
            // list by ID.
            if (styles == null)
                return;
            res.Styles = new List<ExStyle>();
            foreach (XElement style in styles.Elements(GetXName("Style", SPREADSHEET_NS)))
            {
                var s = convertStyle(style);
                res.Styles.Add(s);
            }
        }

        private static ExStyle convertStyle(XElement style)
        {
            // ID is required, since it is read without a null check; cells and Parent links refer
            // to styles by it. Name and Parent are optional.
            ExStyle resStyle = new ExStyle();
            resStyle.ID = style.Attribute(GetXName("ID", SPREADSHEET_NS)).Value;
            XAttribute titleAtrib = style.Attribute(GetXName("Name", SPREADSHEET_NS));
            if (titleAtrib != null)
                resStyle.Name = titleAtrib.Value;

            XAttribute parentAtrib = style.Attribute(GetXName("Parent", SPREADSHEET_NS));
            if (parentAtrib != null)
                resStyle.Parent = parentAtrib.Value;

            XElement alignment = style.Element(GetXName("Alignment", SPREADSHEET_NS));
            if (alignment != null)
            {
                resStyle.Alignment = new ExAlignment();
                XAttribute horizontalAtrib = alignment.Attribute(GetXName("Horizontal", SPREADSHEET_NS));
                // Only the four listed names are accepted, compared case-sensitively; any other
                // Excel value, such as "Justify", leaves Horizontal unset.
                if (horizontalAtrib != null && (
                    horizontalAtrib.Value == HorizontalAlignmentEnum.Center.ToString() ||
                    horizontalAtrib.Value == HorizontalAlignmentEnum.Left.ToString() ||
                    horizontalAtrib.Value == HorizontalAlignmentEnum.Right.ToString() ||
                    horizontalAtrib.Value == HorizontalAlignmentEnum.Stretch.ToString()))
                    resStyle.Alignment.Horizontal = (HorizontalAlignmentEnum)Enum.Parse(typeof(HorizontalAlignmentEnum), horizontalAtrib.Value);

                XAttribute verticalAtrib = alignment.Attribute(GetXName("Vertical", SPREADSHEET_NS));
                // Vertical follows the same rule, accepting only Bottom, Center, Stretch and Top.
                if (verticalAtrib != null && (
                    verticalAtrib.Value == VerticalAlignmentEnum.Bottom.ToString() ||
                    verticalAtrib.Value == VerticalAlignmentEnum.Center.ToString() ||
                    verticalAtrib.Value == VerticalAlignmentEnum.Stretch.ToString() ||
                    verticalAtrib.Value == VerticalAlignmentEnum.Top.ToString()))
                    resStyle.Alignment.Vertical = (VerticalAlignmentEnum)Enum.Parse(typeof(VerticalAlignmentEnum), verticalAtrib.Value);

                XAttribute wrapTextAtrib = alignment.Attribute(GetXName("WrapText", SPREADSHEET_NS));
                // WrapText is kept as the raw attribute string rather than converted to a flag.
                if (wrapTextAtrib != null)
                    resStyle.Alignment.WrapText = wrapTextAtrib.Value;
            }

            XElement interior = style.Element(GetXName("Interior", SPREADSHEET_NS));
            if (interior != null)
            {
                // Only the interior Color is taken; an Interior element without Color leaves
                // Background null.
                XAttribute colorAtrib = interior.Attribute(GetXName("Color", SPREADSHEET_NS));
                if (colorAtrib != null)
                    resStyle.Background = new ExBackground { Color = Utils.ColorFromStr(colorAtrib.Value) };
            }

            XElement borders = style.Element(GetXName("Borders", SPREADSHEET_NS));
            if (borders != null)
            {
                // Each Border child is copied with its Position, LineStyle and Weight as raw
                // strings, and missing attributes stay unset. An empty Borders element still
                // produces an empty list rather than null.
                resStyle.Borders = new List<Border>();
                foreach (XElement border in borders.Elements(GetXName("Border", SPREADSHEET_NS)))
                {
                    var res = new Border();
                    if (border.Attribute(GetXName("Position", SPREADSHEET_NS)) != null)
                        res.Position = border.Attribute(GetXName("Position", SPREADSHEET_NS)).Value;
                    if (border.Attribute(GetXName("LineStyle", SPREADSHEET_NS)) != null)
                        res.LineStyle = border.Attribute(GetXName("LineStyle", SPREADSHEET_NS)).Value;
                    if (border.Attribute(GetXName("Weight", SPREADSHEET_NS)) != null)
                        res.Weight = border.Attribute(GetXName("Weight", SPREADSHEET_NS)).Value;

                    resStyle.Borders.Add(res);
                }
            }

            XElement font = style.Element(GetXName("Font", SPREADSHEET_NS));
            if (font != null)
            {
                resStyle.Font = new ExFont();
                XAttribute fontNameAtrib = font.Attribute(GetXName("FontName", SPREADSHEET_NS));
                if (fontNameAtrib != null)
                    resStyle.Font.FontName = fontNameAtrib.Value;
                XAttribute sizeAtrib = font.Attribute(GetXName("Size", SPREADSHEET_NS));
                if (sizeAtrib != null)
                    resStyle.Font.Size = (int)Math.Round(double.Parse(sizeAtrib.Value, CultureInfo.InvariantCulture));
                XAttribute colorAtrib = font.Attribute(GetXName("Color", SPREADSHEET_NS));
                if (colorAtrib != null)
                    resStyle.Font.Color = Utils.ColorFromStr(colorAtrib.Value);
                XAttribute italicAtrib = font.Attribute(GetXName("Italic", SPREADSHEET_NS));
                // Italic and Bold count only the exact value "1", while Underline counts any
                // non-empty value, for example "Single" or "Double".
                if (italicAtrib != null)
                    resStyle.Font.IsItalic = italicAtrib.Value == "1";
                XAttribute underlineAtrib = font.Attribute(GetXName("Underline", SPREADSHEET_NS));
                if (underlineAtrib != null)
                    resStyle.Font.IsUnderline = !string.IsNullOrEmpty(underlineAtrib.Value);
                XAttribute boldAtrib = font.Attribute(GetXName("Bold", SPREADSHEET_NS));
                if (boldAtrib != null)
                    resStyle.Font.IsBold = boldAtrib.Value == "1";
            }

            return resStyle;
        }

        /// <summary>
        /// Конфертирование WorkSheet в модель
        /// </summary>
        /// <param name="workSheet"></param>
        /// <param name="model"></param>
        /// <param name="mTemplate"></param>
        /// <returns></returns>
        private static void convertWorkSheet(XElement workSheet, Model model, MTemplate mTemplate, XElement root, string cellParseXmlFileName)
        {
            // A sheet with no Row elements gets only its name, and its Cells, Rows and Columns are
            // left unset. The Table element must exist here as well.
            if (!workSheet.Element(GetXName("Table", SPREADSHEET_NS)).Elements(GetXName("Row", SPREADSHEET_NS)).Any())
                model.SheetName = workSheet.Attribute(GetXName("Name", SPREADSHEET_NS)).Value;
            else
            {
                model.Cells = new List<CellTemplate>();
                // rowIndex is zero-based and carries over between rows. A Row with ss:Index jumps
                // to that one-based position minus one; otherwise the row sits one after the
                // previous row. Example: two rows without Index followed by a Row with Index="5"
                // get indices 0, 1 and 4, and Rows ends up as 5.
                int rowIndex = 0;
                int maxRowIndex = 0;
                int maxColIndex = 0;
                var table = workSheet.Element(GetXName("Table", SPREADSHEET_NS));
                string workSheetName = workSheet.Attribute(GetXName("Name", SPREADSHEET_NS)).Value;
                foreach (XElement row in table.Elements(GetXName("Row", SPREADSHEET_NS)))
                {
                    if (row.Attribute(GetXName("Index", SPREADSHEET_NS)) != null)
                        rowIndex = int.Parse(row.Attribute(GetXName("Index", SPREADSHEET_NS)).Value) - 1;
                    // The row height falls back to the sheet's DefaultRowHeight, and to 0 when
                    // neither is given; every cell in the row takes this value as its Height.
                    double rowHeight = 0;
                    if (row.Attribute(GetXName("Height", SPREADSHEET_NS)) != null)
                        rowHeight = double.Parse(row.Attribute(GetXName("Height", SPREADSHEET_NS)).Value, CultureInfo.InvariantCulture);
                    else
                    {
                        if (model.TableInfo.DefaultRowHeight.HasValue)
                            rowHeight = model.TableInfo.DefaultRowHeight.Value;
                    }
                    convertRow(workSheetName, row, model, ref rowIndex, ref maxColIndex, mTemplate, root, cellParseXmlFileName, rowHeight);
                    
                    // convertRow resets maxColIndex to the current row's column count, so this
                    // keeps the largest count over all rows in maxRowIndex, which becomes
                    // model.Columns.
                    if (maxRowIndex < maxColIndex)
                        maxRowIndex = maxColIndex;
                    
                    rowIndex++;
                }
                // After the final increment, rowIndex equals the last row's zero-based index plus
                // one, which counts every row position spanned, including gaps left by Index
                // jumps.
                model.Rows = rowIndex;
                model.Columns = maxRowIndex;
                model.SheetName = workSheetName;
            }
        }

        private static void convertRow(string workSheetName, XElement row, Model model, ref int rowIndex, ref int maxColIndex, MTemplate mTemplate, XElement root, string cellParseXmlFileName, double rowHeight)
        {
            // colIndex is the zero-based column of the next cell. A cell's ss:Index resets it
            // inside getMTemplateCell, and MergeAcross skips the merged columns. Example: a cell
            // at column 1 with MergeAcross="2" gets ColumnSpan 3, and colIndex moves from 1 to 4.
            int colIndex = 0;
            maxColIndex = 0;
            foreach (XElement cell in row.Elements(GetXName("Cell", SPREADSHEET_NS)))
            {
                var mCell = getMTemplateCell(workSheetName, cell, ref rowIndex, ref colIndex, mTemplate, root, cellParseXmlFileName, rowHeight);
                // getMTemplateCell sets Column only from ss:Index, so a zero value takes the
                // running counter instead; for ss:Index="1" both paths give 0.
                if (mCell.Column == 0)
                    mCell.Column = colIndex;
                if (mCell.Row == 0)
                    mCell.Row = rowIndex;

                // Width is looked up in TableInfo for the cell's column, and the span is passed
                // along for merged cells.
                if (mCell.ColumnSpan.HasValue)
                    mCell.Width = model.TableInfo.GetColumnWidth(mCell.Column, mCell.ColumnSpan);
                else
                    mCell.Width = model.TableInfo.GetColumnWidth(mCell.Column);

                // Cells are added in file order, row by row. Cells that the file omits get no
                // entries.
                model.Cells.Add(mCell);
                // A span of 0 is treated the same as no span, so the counter still moves by
                // exactly one.
                if (mCell.ColumnSpan.HasValue && mCell.ColumnSpan.Value != 0)
                    colIndex += mCell.ColumnSpan.Value - 1;
                colIndex++;

                if (maxColIndex < colIndex)
                    maxColIndex = colIndex;
            }
        }

        /// <summary>
        /// получение первого родительского стил€, имена которого начинаютс§ с одного из имЄн-перечислений
        /// </summary>
        /// <param name="styles"></param>
        /// <param name="curStyle"></param>
        /// <param name="startWithValues"></param>
        /// <returns></returns>
        private static ExStyle getFirstParentStyleNameStartWith(IEnumerable<ExStyle> styles, ExStyle curStyle, IEnumerable<string> startWithValues)
        {
            if (!string.IsNullOrEmpty(curStyle.Name))
            {
                var nameStyleBaseStartsWith = startWithValues.Where(v => curStyle.Name.StartsWith(v));
                if (nameStyleBaseStartsWith.Any())
                    return curStyle;
            }
            if (!string.IsNullOrEmpty(curStyle.Parent))
            {
                // Single throws when the Parent ID is missing from styles or appears more than
                // once, so every Parent must name exactly one parsed style.
                var parentStyle = styles.Single(a => a.ID == curStyle.Parent);
                return getFirstParentStyleNameStartWith(styles, parentStyle, startWithValues);
            }
            return null;
        }

        private static CellTemplate getMTemplateCell(string workSheetName, XElement e, ref int rowIndex, ref int colIndex, MTemplate mTemplate, XElement root, string cellParseXmlFileName, double rowHeight)
        {
            // A cell starts read-only and becomes editable only when its style chain matches an
            // editable prefix; the IsReadonly value finally stored comes from this flag.
            bool isReadonly = true;
            CellTemplate res = new CellTemplate();
            res.Height = rowHeight;
            var styleAtrib = e.Attribute(GetXName("StyleID", SPREADSHEET_NS));
            if (styleAtrib != null)
                res.StyleID = styleAtrib.Value;
            // A cell without a StyleID, or with an ID not in the list, skips all style-based
            // checks: it stays read-only and its header fields keep their initial values.
            var curStyle = mTemplate.Styles.SingleOrDefault(a => a.ID == res.StyleID);
            if (curStyle != null)
            {
                // если стиль ячейки входит в перечень редактируемых, то сделать ее доступной для редактирования
                var parentStyleName = getFirstParentStyleNameStartWith(mTemplate.Styles, curStyle, __noReadonlyStyleList);
                if (parentStyleName != null)
                    isReadonly = false;

                res.IsHeader = false;
                res.HeaderRef = null;
                // Header detection uses the same ancestor walk. Any ancestor named with the prefix
                // "Header" marks the cell, and a "Header__" ancestor also supplies HeaderRef, so
                // "Header__Total" gives "Total"; a name of just "Header__" leaves HeaderRef null.
                var parentHeaderStyle = getFirstParentStyleNameStartWith(mTemplate.Styles, curStyle, new[] { "Header" });
                if (parentHeaderStyle != null)
                {
                    // если €чейка €вл€етс€ шапкой, то сделать ее readonly
                    res.IsHeader = true;
                    var parentHeaderRefStyle = getFirstParentStyleNameStartWith(mTemplate.Styles, curStyle, new[] { "Header__" });
                    if (parentHeaderRefStyle != null)
                    {
                        string headerRef = parentHeaderRefStyle.Name.Replace("Header__", "").Trim();
                        if (headerRef.Length > 0)
                            res.HeaderRef = headerRef;
                    }
                }
            }
            var indexAtrib = e.Attribute(GetXName("Index", SPREADSHEET_NS));
            if (indexAtrib != null)
            {
                // ss:Index is one-based in the file. It is stored zero-based and copied into the
                // row's running counter, so the following cells continue from this column.
                res.Column = int.Parse(indexAtrib.Value) - 1;
                colIndex = res.Column;
            }
            var formulaAtrib = e.Attribute(GetXName("Formula", SPREADSHEET_NS));
            if (formulaAtrib != null)
            {
                // The formula text is rewritten before it is stored: source references become
                // braced GUIDs and, when a parse file is given, cell addresses are shifted to
                // zero-based numbers.
                res.Formula = getFormula(workSheetName, formulaAtrib.Value, mTemplate, root, cellParseXmlFileName);
                res.IsReadonly = true;
            }
            var mergeAcrossAtrib = e.Attribute(GetXName("MergeAcross", SPREADSHEET_NS));
            if (mergeAcrossAtrib != null)
            {
                int mergeAcross = int.Parse(mergeAcrossAtrib.Value);
                // MergeAcross and MergeDown count the extra cells, so a value of 1 becomes a span
                // of 2.
                res.ColumnSpan = mergeAcross + 1;
            }
            var mergeDownAtrib = e.Attribute(GetXName("MergeDown", SPREADSHEET_NS));
            if (mergeDownAtrib != null)
            {
                int mergeDown = int.Parse(mergeDownAtrib.Value);
                res.RowSpan = mergeDown + 1;
            }
            // The content of Data may be plain text or nested formatting elements, and
            // getCellDataContent chooses the representation.
            XElement data = e.Element(GetXName("Data", SPREADSHEET_NS));
            if (data != null)
            {
                res.Data = new Data();
                var typeAtrib = data.Attribute(GetXName("Type", SPREADSHEET_NS));
                if (typeAtrib != null)
                    res.Data.Type = (TypeEnum)Enum.Parse(typeof(TypeEnum), typeAtrib.Value);
                res.Data.Value = getCellDataContent(data);
            }
            XElement comment = e.Element(GetXName("Comment", SPREADSHEET_NS));
            if (comment != null)
            {
                res.Comment = new Comment();
                // Comment content is read with the same routine as cell data, giving either a
                // string or a list of runs.
                res.Comment.Value = getCellDataContent(comment);
            }
            res.IsReadonly = isReadonly;
            return res;
        }

        /// <summary>
        /// получение формулы в формате local1.2010.1
        /// </summary>
        /// <param name="formula"></param>
        /// <returns></returns>
        private static string getFormula(string workSheetName, string formula, MTemplate mTemplate, XElement root, string cellParseXmlFileName)
        {
            StateMachine stateMachine = null;
            // A parse file that is named but missing is an error, while a null or empty name only
            // skips the address rewrite. The state machine is rebuilt from the file for every
            // formula.
            if (!string.IsNullOrEmpty(cellParseXmlFileName) && !File.Exists(cellParseXmlFileName))
                throw new InvalidOperationException(string.Format("File \"{0}\" not found.", cellParseXmlFileName));
            if (!string.IsNullOrEmpty(cellParseXmlFileName) && File.Exists(cellParseXmlFileName))
                stateMachine = initStateMachine(cellParseXmlFileName);
            // Quoted names in the formula are treated as external sources. Each one is registered
            // without its quotes, and every occurrence followed by "!" is replaced by the braced
            // GUID, so 'Name'!R1C1 becomes {guid}R1C1.
            var extSources = getFormulaExtSources(formula);

            foreach (var extSource in extSources)
            {
                // Quotes are stripped before the lookup, so a quoted reference and the unquoted
                // sheet loop below resolve the same name to the same source.
                Guid sourceGuid = mTemplate.FindOrCreateSource(extSource.Replace("'", ""), root);
                formula = formula.Replace(extSource + "!", "{" + string.Format("{0}", sourceGuid.ToString()) + "}");
            }
            // заменить ссылки на листы в этой же книге в формулах
            // например: DataMatching!RC[0] заменить на {23FB05F2-FE2F-4E44-93E9-64BC76305059}RC[0]
            foreach (string sheetName in mTemplate.workSheetNames)
            {
                // A sheet is registered as a source only when the formula actually references it,
                // so sheets that are not referenced add no sources.
                var sheetNameWithEx = string.Format("{0}!", sheetName);
                if (formula.Contains(sheetNameWithEx))
                {
                    Guid sourceGuid = mTemplate.FindOrCreateSource(sheetName, root);
                    formula = formula.Replace(sheetNameWithEx, "{" + sourceGuid.ToString() + "}");
                }
            }
            

            if (stateMachine != null)
            {
                // The state machine splits the formula into items. Lexem items are cell addresses,
                // parsed and shifted down by one in each coordinate that is present; all other
                // items are copied unchanged. Example: a lexem whose Cell has Row 3 and Col 2 is
                // written back with Row 2 and Col 1, and a coordinate absent from the lexem stays
                // absent.
                stateMachine.Start(formula);
                var outItems = stateMachine.OutDataList;
                StringBuilder content = new StringBuilder();
                foreach (var outItem in outItems)
                {
                    if (outItem is Lexem)
                    {
                        Cell cell = Cell.Parse(outItem.Value);

                        if (cell.Col.HasValue)
                            cell.Col = cell.Col - 1;
                        if (cell.Row.HasValue)
                            cell.Row = cell.Row - 1;
                        content.Append(cell.ToString());
                    }
                    else
                    {
                        content.Append(outItem.Value);
                    }
                }
                formula = content.ToString();
            }
            return formula;
        }

        /// <summary>
        /// получить ресурсы, на которые есть ссылка в формуле
        /// </summary>
        /// <param name="formula">формула</param>
        /// <returns></returns>
        private static List<string> getFormulaExtSources(string formula)
        {
            // Collects every substring enclosed in single quotes, quotes included, in order of
            // appearance; an opening quote with no closing quote is dropped. Example:
            // "='A'!R1C1+'B'!R2C2" gives "'A'" and "'B'", and the text outside the quotes is
            // ignored.
            List<string> res = new List<string>();
            char modeChar = '\'';
            StringBuilder source = new StringBuilder();
            for (int i = 0; i < formula.Length; i++)
            {
                char c = formula[i];
                if (c == modeChar)
                {
                    if (source.Length == 0)
                        source.Append(c);
                    else
                    {
                        source.Append(c);
                        res.Add(source.ToString());
                        source.Remove(0, source.Length);
                    }
                }
                else
                {
                    if(source.Length>0){
                        source.Append(c);
                    }
                }
            }
            return res;            
        }

        /// <summary>
        /// получение содержимого ячейки
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static object getCellDataContent(XElement data)
        {
           
            // Plain text comes back as a string; any child element marks formatted text, which
            // comes back as a list of DataFont runs.
            if (!data.Elements().Any())
                return data.Value.Replace("&#10;","\r\n");
            else
                return getCellContentComplex(data.Nodes(), false, false, false);
        }

        private static List<DataFont> getCellContentComplex(IEnumerable<XNode> nodes, bool isBold, bool isItalic, bool isUnderline) 
        {
            List<DataFont> resContents = new List<DataFont>();
            foreach (var node in nodes)
            {
                if (node.NodeType == XmlNodeType.Text)
                {
                    DataFont dataFont = new DataFont() { IsBold = isBold, IsItalic = isItalic, IsUnderline = isUnderline,
                        Value = node.ToString().Replace("&#10;","\r\n")
                    };
                    resContents.Add(dataFont);
                }
                else if (node.NodeType == XmlNodeType.Element)
                {
                    XElement e = node as XElement;
                    if (e.Name.LocalName == "Font")
                    {
                        
                        DataFont dataFont = new DataFont();
                        XAttribute sizeAtrib = e.Attribute(GetXName("Size", HTML40_NS));
                        if (sizeAtrib != null)
                            dataFont.Size = int.Parse(sizeAtrib.Value);
                        XAttribute colorAtrib = e.Attribute(GetXName("Color", HTML40_NS));
                        if (colorAtrib != null)
                            dataFont.Color = Utils.ColorFromStr(colorAtrib.Value);
                        XAttribute faceAtrib = e.Attribute(GetXName("Face", HTML40_NS));
                        if (faceAtrib != null)
                            dataFont.FontName = faceAtrib.Value;
                        dataFont.IsBold = isBold;
                        dataFont.IsItalic = isItalic;
                        dataFont.IsUnderline = isUnderline;

                        dataFont.Value = e.Value.Replace("&#10;", "\r\n");
                        resContents.Add(dataFont);
                    }
                    else 
                    {
                        List<DataFont> values = null;
                        
                        // найти стиль шрифта
                        switch (e.Name.LocalName.ToString())
                        {
                                // B I U
                            case "B":
                                values = getCellContentComplex(e.Nodes(), true, isItalic, isUnderline);
                                break;
                            case "I":
                                values = getCellContentComplex(e.Nodes(), isBold, true, isUnderline);
                                break;
                            case "U":
                                values = getCellContentComplex(e.Nodes(), isBold, isItalic, true);
                                break;
                        }
                        if (values != null)
                        {
                            foreach (var value in values)
                                resContents.Add(value);
                        }
                    }
                }
            }
            return resContents;
        }

        #region сonditional formatting

        /// <summary>
        /// Получение списка условных форматирований ячеек на текущем листе
        /// <ConditionalFormatting xmlns="urn:schemas-microsoft-com:office:excel">
        /// </summary>
        private static void convertConditionalFormatting(XElement workSheet, Model model, MTemplate mTemplate, string cellParseXmlFileName)
        {
            // Sheets without ConditionalFormatting blocks leave ConditionalFormattings null.
            if (!workSheet.Elements(GetXName("ConditionalFormatting", EXCEL_NS)).Any())
                return;
            StateMachine stateMachine = null;
            // The parse-file rule is the same as in getFormula: a named but missing file throws,
            // and with no name, conditions on multi-cell ranges are skipped below.
            if (!string.IsNullOrEmpty(cellParseXmlFileName) && !File.Exists(cellParseXmlFileName))
                throw new InvalidOperationException(string.Format("File \"{0}\" not found.", cellParseXmlFileName));
            if (!string.IsNullOrEmpty(cellParseXmlFileName) && File.Exists(cellParseXmlFileName))
                stateMachine = initStateMachine(cellParseXmlFileName);
            model.ConditionalFormattings = new List<ConditionalFormatting>();
            foreach (XElement condFormatting in workSheet.Elements(GetXName("ConditionalFormatting", EXCEL_NS)))
            {
                ConditionalFormatting mCondFormatting = new ConditionalFormatting();
                XElement range = condFormatting.Element(GetXName("Range", EXCEL_NS));
                if (range != null) 
                {
                    // Range splits its text into local ranges and rebuilds its Value before the
                    // conditions below use IsSingleCell and LocalRanges.
                    mCondFormatting.Range = new Range { Value = range.Value };
                    mCondFormatting.Range.InitLocalRanges();
                    mCondFormatting.Range.RecalculateValue();
                }
                
                //найти все блоки
                //<Condition>
                var conditions = condFormatting.Elements(GetXName("Condition", EXCEL_NS));
                // Conditions stays null when a block has no Condition elements.
                if (conditions.Any())
                    mCondFormatting.Conditions = new List<Condition>();
                foreach (XElement condition in conditions)
                {
                    Condition mCondition = new Condition();
                    //   <Value1 xml:lang="en-us">ISERROR(RC[1])</Value1>
                    mCondition.Value = condition.Element(GetXName("Value1", EXCEL_NS)).Value;
                    //   <Format Style="background:#FFC7CE;mso-pattern:black none fat-down-diagonal;
                    //    color:#9C0006">
                    XElement format = condition.Element(GetXName("Format", EXCEL_NS));
                    if (format != null)
                    {
                        mCondition.Format = new Format();
                        // Style is an unqualified attribute and is kept as the raw style string.
                        var styleAtrib = format.Attribute(GetXName("Style", ""));
                        if (styleAtrib != null)
                            mCondition.Format.Style = styleAtrib.Value;
                    }
                    
                    //заменить ссылку на ячейку при простой форме
                    if (mCondFormatting.Range.IsSingleCell)
                    {
                        // For a single-cell range, the condition may be just that cell's address.
                        // The start cell is moved up by one in each coordinate so it can be
                        // compared with the condition text, and the matching zero-based model cell
                        // is then found with the reverse shift. If that cell has a formula and
                        // Boolean data, its formula replaces the condition value; if the cell is
                        // missing, an exception is thrown.
                        var cell = mCondFormatting.Range.LocalRanges.Single().StartCell;
                        cell.Col = cell.Col + 1;
                        cell.Row = cell.Row + 1;
                        if (mCondition.Value == cell.ToString())
                        {
                            //значит поле надо смотреть
                            var m = model.Cells.SingleOrDefault(a => a.Row == (cell.Row - 1) && a.Column == (cell.Col - 1));
                            if (m == null)
                                throw new InvalidOperationException(string.Format("cell {0} not exists", mCondition.Value));
                            if (!string.IsNullOrEmpty(m.Formula) && m.Data.Type == TypeEnum.Boolean)
                                mCondition.Value = m.Formula;
                        }
                    }
                    else 
                    {
                        // Without a parse file, a condition on a multi-cell range is skipped and
                        // not added.
                        if (stateMachine == null)
                            continue;
                        mCondition.Value = correctConditionValue(stateMachine, mCondition.Value);
                    }
                    mCondFormatting.Conditions.Add(mCondition);
                    model.ConditionalFormattings.Add(mCondFormatting);
                }
            }
        }
        /// <summary>
        /// Loads the parse rules as UTF-8 XML and builds a new StateMachine from them on every
        /// call.
        /// </summary>
        private static StateMachine initStateMachine(string cellParseXmlFileName) 
        {
            using (var fileStream = File.OpenRead(cellParseXmlFileName))
            using (var reader = new StreamReader(fileStream, Encoding.UTF8))
                return StateMachine.Parse(XElement.Parse(reader.ReadToEnd()));
        }
        /// <summary>
        /// Performs the same address rewrite as getFormula: each Lexem item is parsed as a Cell and
        /// moved down by one in every coordinate it has, and the other items pass through
        /// unchanged.
        /// </summary>
        private static string correctConditionValue(StateMachine stateMachine, string conditionValue)
        {
            stateMachine.Start(conditionValue);
            StringBuilder content = new StringBuilder();
            var outItems = stateMachine.OutDataList;
            foreach (var outItem in outItems)
            {
                if (outItem is Lexem)
                {
                    Cell cell = Cell.Parse(outItem.Value);
                    
                    if (cell.Col.HasValue)
                        cell.Col = cell.Col - 1;
                    if (cell.Row.HasValue)
                        cell.Row = cell.Row - 1;
                    content.Append(cell.ToString());
                }
                else
                {
                    content.Append(outItem.Value);
                }
            }
            
            return content.ToString();
        }
        #endregion
        #region Методы для кросснутия шаблона из Excel-файлов

        /// <summary>
        /// получить Excel-2003 (xml) - версию файла, загруженного Excel-2010 
        /// </summary>
        /// <param name="excelFileName"></param>
        /// <returns></returns>
        private static string saveExcelFileAsXml(string excelFileName)
        {
            // The copy goes to the temp folder under the original file name. If that name is
            // taken, GetTempFileName creates a unique empty file, which is deleted so that
            // File.Copy, which does not overwrite, can use the name.
            string tempFileName = Path.Combine(Path.GetTempPath(), Path.GetFileName(excelFileName));
            if (File.Exists(tempFileName))
            {
                tempFileName = Path.GetTempFileName();
                if (File.Exists(tempFileName))
                {
                    File.SetAttributes(tempFileName, FileAttributes.Normal);
                    File.Delete(tempFileName);
                }
            }
            File.Copy(excelFileName, tempFileName);
            Excel.Application excelApplication = null;
            // A new Excel instance is started for each conversion and opens the temp copy, so the
            // source file is never opened by Excel.
            excelApplication = new Excel.Application();
            excelApplication.Workbooks.Open(tempFileName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            
            // The output goes next to the source workbook as its full name plus ".xml", for
            // example "book.xlsx.xml". A leftover file of that name is deleted first, so SaveAs
            // writes a fresh one.
            string xmlFileName = string.Format("{0}{1}", excelFileName, ".xml");
            if (File.Exists(xmlFileName))
                File.Delete(xmlFileName);
            
            // xlXMLSpreadsheet is the Excel 2003 XML format that the parser reads. After saving,
            // the workbooks are closed and Excel quits before the temp copy is deleted.
            excelApplication.ActiveWorkbook.SaveAs(xmlFileName, Excel.XlFileFormat.xlXMLSpreadsheet, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            excelApplication.Workbooks.Close();
            excelApplication.Quit();
            
            if (File.Exists(tempFileName))
                File.Delete(tempFileName);
            return xmlFileName;
        }
        #endregion Методы для кросснутия шаблона из Excel-файлов

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// Добавление документов Word в составе книги Excel
        /// </summary>
        /// <param name="mTemplate"></param>
        /// <param name="wordDocument"></param>
        /// <returns></returns>
        public static void AddWordDocument(MTemplate mTemplate, string wordDocument) 
        {
            lock (__locker)
            {
                // Needs mTemplate.Models with a ModelList already set, as after parsing a workbook
                // that has sheets. The document is opened hidden, converted to an XElement and
                // appended as a Word model named by its file name, and the document is closed
                // afterwards.
                var tWordWork = WW.TWordWork.GetWordWork();
                tWordWork.Visible = false;
                tWordWork.OpenDocument(wordDocument);
                var root = tWordWork.GetDocXElementComplex();

                var wordModel = new Model
                {
                    IsWord = true,
                    SheetName = Path.GetFileName(wordDocument),
                    WordElement = root
                };
                mTemplate.Models.ModelList.Add(wordModel);
                tWordWork.CloseDocument();
            }
        }
        
        /// <summary>
        /// Parses the file as XML and returns the CheckSum of the first Properties child of the
        /// root. A missing element throws a null reference error, and a non-numeric or negative
        /// value makes uint.Parse throw.
        /// </summary>
        public static uint GetChecksum(string fileName) 
        { 
            lock (__locker)
            {
                XElement root = XElement.Parse(Utils.ReadFile(fileName));
                return uint.Parse(root.Element("Properties").Element("CheckSum").Value);
            }
        }
    }
}
