using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;
using Contracts;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// One formatted run of rich cell text (Data or Comment), written as a Font element
    /// </summary>
    public class DataFont : IToXElement
    {
        public string Value { get; set; }
        public string FontName { get; set; }
        public int Size { get; set; }
        // Kept as "#RRGGBB", the form the template holds, so that cells are written without
        // loading WPF's Color
        private string _color;
        public Color? Color
        {
            get { return _color == null ? (Color?)null : Utils.ColorFromStr(_color); }
            set { _color = value.HasValue ? ExStyle.ColorToStr(value.Value) : null; }
        }
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public bool IsUnderline { get; set; }

        public XElement ToXElement()
        {
            var e = new XElement("Font");
            if (_color != null) e.Add(new XAttribute("Color", _color));
            if (FontName != null) e.Add(new XAttribute("FontName", FontName));
            if (IsBold) e.Add(new XAttribute("IsBold", true));
            if (Size > 0) e.Add(new XAttribute("Size", Size));
            if (IsUnderline) e.Add(new XAttribute("IsUnderline", true));
            if (IsItalic) e.Add(new XAttribute("IsItalic", true));
            e.Value = Value ?? "";
            return e;
        }

        /// <summary>
        /// Content of a Data or Comment element: its text, or the runs of its Font children
        /// </summary>
        internal static object ParseContent(XElement e)
        {
            if (!e.Elements("Font").Any())
                return e.Value;
            var res = new List<DataFont>();
            foreach (var x in e.Elements("Font"))
            {
                var font = new DataFont { Value = x.Value };
                if (x.Attribute("Color") != null) font._color = x.Attribute("Color").Value;
                if (x.Attribute("FontName") != null) font.FontName = x.Attribute("FontName").Value;
                if (x.Attribute("Size") != null) font.Size = int.Parse(x.Attribute("Size").Value);
                font.IsBold = x.Attribute("IsBold") != null && bool.Parse(x.Attribute("IsBold").Value);
                font.IsUnderline = x.Attribute("IsUnderline") != null && bool.Parse(x.Attribute("IsUnderline").Value);
                font.IsItalic = x.Attribute("IsItalic") != null && bool.Parse(x.Attribute("IsItalic").Value);
                res.Add(font);
            }
            return res;
        }
    }
}
