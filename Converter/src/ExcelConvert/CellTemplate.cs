/*
 * Holds one cell of a template sheet and turns it into a Cell XML element and back: ToXElement
 * writes only the parts that are set, and Parse reads them back, taking a missing attribute as
 * zero, null or false.
 */
using System.Globalization;
using System.Xml.Linq;
using Contracts;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// One cell of a template sheet: position (0-based), spans, style, formula and content
    /// </summary>
    public class CellTemplate : IToXElement
    {
        public int Row { get; set; }
        public int Column { get; set; }
        // Unset spans mean one row or column
        public int? RowSpan { get; set; }
        public int? ColumnSpan { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public string StyleID { get; set; }
        public bool IsReadonly { get; set; }
        public bool IsHeader { get; set; }
        public string HeaderRef { get; set; }
        public string Formula { get; set; }
        public Data Data { get; set; }
        public Comment Comment { get; set; }

        public XElement ToXElement()
        {
            // Row and Column are always written, so a cell at 0,0 still carries both; Parse leaves
            // them 0 when they are absent.
            var e = new XElement("Cell", new XAttribute("Row", Row), new XAttribute("Column", Column));
            // A span is written only when it has a value, and Parse leaves it null when absent, so
            // an unset span survives the round trip.
            if (RowSpan.HasValue) e.Add(new XAttribute("RowSpan", RowSpan.Value));
            if (ColumnSpan.HasValue) e.Add(new XAttribute("ColumnSpan", ColumnSpan.Value));
            // Flags are written only when set; a missing flag reads back as false
            if (IsReadonly) e.Add(new XAttribute("IsReadonly", true));
            if (IsHeader) e.Add(new XAttribute("IsHeader", true));
            if (HeaderRef != null) e.Add(new XAttribute("HeaderRef", HeaderRef));
            // An empty Formula is not written, so it reads back as null rather than an empty
            // string.
            if (!string.IsNullOrEmpty(Formula)) e.Add(new XAttribute("Formula", Formula));
            if (StyleID != null) e.Add(new XAttribute("StyleID", StyleID));
            // Invariant culture writes 12.5 as "12.5" whatever the machine's culture; a zero or
            // negative size is left out and reads back as 0.
            if (Width > 0) e.Add(new XAttribute("Width", Width.ToString(CultureInfo.InvariantCulture)));
            if (Height > 0) e.Add(new XAttribute("Height", Height.ToString(CultureInfo.InvariantCulture)));
            if (Data != null) e.Add(Data.ToXElement());
            if (Comment != null) e.Add(Comment.ToXElement());
            return e;
        }

        public static CellTemplate Parse(XElement e)
        {
            var res = new CellTemplate();
            if (e.Attribute("Row") != null) res.Row = int.Parse(e.Attribute("Row").Value);
            if (e.Attribute("Column") != null) res.Column = int.Parse(e.Attribute("Column").Value);
            if (e.Attribute("RowSpan") != null) res.RowSpan = int.Parse(e.Attribute("RowSpan").Value);
            if (e.Attribute("ColumnSpan") != null) res.ColumnSpan = int.Parse(e.Attribute("ColumnSpan").Value);
            res.IsReadonly = e.Attribute("IsReadonly") != null && bool.Parse(e.Attribute("IsReadonly").Value);
            res.IsHeader = e.Attribute("IsHeader") != null && bool.Parse(e.Attribute("IsHeader").Value);
            if (e.Attribute("HeaderRef") != null) res.HeaderRef = e.Attribute("HeaderRef").Value;
            if (e.Attribute("Formula") != null) res.Formula = e.Attribute("Formula").Value;
            if (e.Attribute("StyleID") != null) res.StyleID = e.Attribute("StyleID").Value;
            // A comma is turned into a dot first, so "12,5" also parses as 12.5.
            if (e.Attribute("Width") != null) res.Width = double.Parse(e.Attribute("Width").Value.Replace(',', '.'), CultureInfo.InvariantCulture);
            if (e.Attribute("Height") != null) res.Height = double.Parse(e.Attribute("Height").Value.Replace(',', '.'), CultureInfo.InvariantCulture);
            var x = e.Element("Data");
            if (x != null)
            {
                // The content is the element's text or, when it has Font children, a list of
                // DataFont runs.
                res.Data = new Data { Value = DataFont.ParseContent(x) };
                // Without a Type attribute the type stays Number, the first TypeEnum member; an
                // unknown name makes Enum.Parse throw.
                if (x.Attribute("Type") != null) res.Data.Type = (TypeEnum)System.Enum.Parse(typeof(TypeEnum), x.Attribute("Type").Value);
            }
            if (e.Element("Comment") != null)
                res.Comment = new Comment { Value = DataFont.ParseContent(e.Element("Comment")) };
            return res;
        }
    }
}
