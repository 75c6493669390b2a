// Stand-in for Excel's own reading and writing of XML Spreadsheet 2003 files: cell values, styles
// (kept as "Element:Attribute" pairs), merges, column widths and row heights.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Excel
{
    internal static class ExcelXml
    {
        private static readonly XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
        private static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        /// <summary>Fills the empty workbook from the file and keeps the file to write back.</summary>
        public static void Read(Workbook book, XDocument doc)
        {
            // A style's ss:Parent and the Default style are not applied here, and StyleIDs on rows
            // or columns are ignored, where Excel applies all of these.
            var styles = (doc.Root.Element(ss + "Styles")?.Elements(ss + "Style") ?? Enumerable.Empty<XElement>()).ToDictionary(
                s => (string)s.Attribute(ss + "ID"),
                s => s.Elements().SelectMany(e => e.Name.LocalName == "Borders"
                    ? e.Elements().SelectMany(b => Pairs(b, "Border." + (string)b.Attribute(ss + "Position")))
                    : Pairs(e, e.Name.LocalName)).ToList());
            foreach (var xSheet in doc.Root.Elements(ss + "Worksheet"))
            {
                var sheet = new Worksheet(book, (string)xSheet.Attribute(ss + "Name"));
                book.Worksheets.List.Add(sheet);
                var table = xSheet.Element(ss + "Table");
                if (table == null)
                    continue;
                int column = 0, row = 0;
                foreach (var xColumn in table.Elements(ss + "Column"))
                {
                    column = (int?)xColumn.Attribute(ss + "Index") ?? column + 1;
                    for (int span = (int?)xColumn.Attribute(ss + "Span") ?? 0; span >= 0; span--, column++)
                        if (xColumn.Attribute(ss + "Width") != null)
                            sheet.ColumnWidths[column] = (double)xColumn.Attribute(ss + "Width") / Worksheet.PointsPerCharacter;
                    column--;
                }
                foreach (var xRow in table.Elements(ss + "Row"))
                {
                    row = (int?)xRow.Attribute(ss + "Index") ?? row + 1;
                    if (xRow.Attribute(ss + "Height") != null)
                        sheet.RowHeights[row] = (double)xRow.Attribute(ss + "Height");
                    column = 0;
                    foreach (var xCell in xRow.Elements(ss + "Cell"))
                    {
                        column = (int?)xCell.Attribute(ss + "Index") ?? column + 1;
                        int across = (int?)xCell.Attribute(ss + "MergeAcross") ?? 0, down = (int?)xCell.Attribute(ss + "MergeDown") ?? 0;
                        var data = new Dictionary<string, object>();
                        if (xCell.Attribute(ss + "StyleID") != null && styles.TryGetValue((string)xCell.Attribute(ss + "StyleID"), out var style))
                            style.ForEach(p => data[p.Key] = p.Value);
                        // An ss:Formula attribute is not read, so the cell keeps only the stored
                        // result, where Excel keeps the formula.
                        var xData = xCell.Element(ss + "Data");
                        if (xData != null)
                            data["Data"] = FromXml((string)xData.Attribute(ss + "Type"), xData.Value);
                        sheet.CellData[(row, column)] = data;
                        if (across > 0 || down > 0)
                            sheet.Merged.Add(new Range(sheet, row, column, row + down, column + across));
                        column += across;
                    }
                    row += (int?)xRow.Attribute(ss + "Span") ?? 0;
                }
            }
            book.Source = doc;
        }

        /// <summary>The workbook as made in memory, one style for each distinct cell format.</summary>
        public static XDocument Write(Workbook book)
        {
            var styles = new Dictionary<string, XElement>();
            var xSheets = book.Worksheets.List.Select(sheet =>
            {
                var covered = new HashSet<(int, int)>(sheet.Merged.SelectMany(m =>
                    from r in Enumerable.Range(m.Row1, m.Row2 - m.Row1 + 1)
                    from c in Enumerable.Range(m.Column1, m.Column2 - m.Column1 + 1)
                    where r != m.Row1 || c != m.Column1
                    select (r, c)));
                var table = new XElement(ss + "Table",
                    sheet.ColumnWidths.OrderBy(w => w.Key).Select(w => new XElement(ss + "Column",
                        new XAttribute(ss + "Index", w.Key), new XAttribute(ss + "Width", w.Value * Worksheet.PointsPerCharacter))));
                var rows = sheet.CellData.Keys.Where(k => !covered.Contains(k)).Select(k => k.Row).Concat(sheet.RowHeights.Keys).Distinct().OrderBy(r => r);
                foreach (int r in rows)
                {
                    var xRow = new XElement(ss + "Row", new XAttribute(ss + "Index", r));
                    if (sheet.RowHeights.TryGetValue(r, out double height))
                        xRow.Add(new XAttribute(ss + "Height", height));
                    foreach (var cell in sheet.CellData.Where(p => p.Key.Row == r && !covered.Contains(p.Key)).OrderBy(p => p.Key.Column))
                    {
                        var xCell = new XElement(ss + "Cell", new XAttribute(ss + "Index", cell.Key.Column));
                        var merge = sheet.Merged.LastOrDefault(m => m.Row1 == r && m.Column1 == cell.Key.Column);
                        if (merge != null)
                            xCell.Add(new XAttribute(ss + "MergeAcross", merge.Column2 - merge.Column1), new XAttribute(ss + "MergeDown", merge.Row2 - merge.Row1));
                        var format = cell.Value.Where(p => p.Key != "Data" && p.Value != null).OrderBy(p => p.Key)
                            .Select(p => new KeyValuePair<string, string>(p.Key, ToXml(p.Key, p.Value))).ToList();
                        if (format.Count > 0)
                            xCell.Add(new XAttribute(ss + "StyleID", StyleId(styles, format)));
                        if (cell.Value.TryGetValue("Data", out object value) && value != null)
                            xCell.Add(new XElement(ss + "Data", new XAttribute(ss + "Type", TypeOf(value)), ToXml("Data", value)));
                        xRow.Add(xCell);
                    }
                    table.Add(xRow);
                }
                return new XElement(ss + "Worksheet", new XAttribute(ss + "Name", sheet.Name), table);
            }).ToList();
            // Only Styles and the worksheets are written: no DocumentProperties, ExcelWorkbook or
            // WorksheetOptions elements, which Excel adds to its own files.
            return new XDocument(
                new XProcessingInstruction("mso-application", "progid=\"Excel.Sheet\""),
                new XElement(ss + "Workbook", new XAttribute(XNamespace.Xmlns + "ss", ss.NamespaceName), new XAttribute("xmlns", ss.NamespaceName),
                    new XElement(ss + "Styles", styles.Values), xSheets));
        }

        private static IEnumerable<KeyValuePair<string, object>> Pairs(XElement e, string prefix)
        {
            return e.Attributes().Where(a => a.Name.Namespace == ss && a.Name.LocalName != "Position")
                .Select(a => new KeyValuePair<string, object>(prefix + ":" + a.Name.LocalName, a.Value));
        }

        private static string StyleId(Dictionary<string, XElement> styles, List<KeyValuePair<string, string>> format)
        {
            string key = string.Join("\n", format);
            if (!styles.TryGetValue(key, out var style))
            {
                styles[key] = style = new XElement(ss + "Style", new XAttribute(ss + "ID", "s" + (styles.Count + 21)));
                foreach (var part in format.GroupBy(p => p.Key.Split(':')[0]))
                {
                    string[] names = part.Key.Split('.');
                    var e = new XElement(ss + names[0], part.Select(p => new XAttribute(ss + p.Key.Split(':')[1], p.Value)));
                    if (names.Length == 1)
                        style.Add(e);
                    else
                    {
                        e.Add(new XAttribute(ss + "Position", names[1]));
                        (style.Element(ss + "Borders") ?? Added(style, new XElement(ss + "Borders"))).Add(e);
                    }
                }
            }
            return (string)style.Attribute(ss + "ID");
        }

        private static XElement Added(XElement parent, XElement child)
        {
            parent.Add(child);
            return child;
        }

        /// <summary>A value as the code set it, in the file's spelling (colours are Excel's BGR numbers).</summary>
        private static string ToXml(string key, object value)
        {
            if (key.EndsWith(":Color") && !(value is string))
            {
                int bgr = Convert.ToInt32(value);
                return string.Format("#{0:X2}{1:X2}{2:X2}", bgr & 0xFF, (bgr >> 8) & 0xFF, (bgr >> 16) & 0xFF);
            }
            if (value is XlBorderWeight weight)
                return weight == XlBorderWeight.xlHairline ? "0" : weight == XlBorderWeight.xlThin ? "1" : weight == XlBorderWeight.xlMedium ? "2" : "3";
            if (value is bool flag)
                return key == "Font:Underline" ? (flag ? "Single" : "None") : flag ? "1" : "0";
            if (value is DateTime date)
                return date.ToString("yyyy-MM-ddTHH:mm:ss.fff", inv);
            if (value is Enum)
                return Regex.Replace(value.ToString(), "^xl(HAlign|VAlign|LineStyle)?", "");
            return Convert.ToString(value, inv);
        }

        private static string TypeOf(object value)
        {
            TypeCode code = Type.GetTypeCode(value.GetType());
            return code == TypeCode.Boolean ? "Boolean" : code == TypeCode.DateTime ? "DateTime"
                : code >= TypeCode.SByte && code <= TypeCode.Decimal ? "Number" : "String";
        }

        private static object FromXml(string type, string text)
        {
            switch (type)
            {
                case "Number": return double.Parse(text, inv);
                case "Boolean": return text == "1";
                case "DateTime": return DateTime.Parse(text, inv);
                default: return text;
            }
        }
    }
}
