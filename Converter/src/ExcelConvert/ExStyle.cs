/*
 * Converts a workbook cell style to and from the Style element of a template. ToXElement writes
 * each part only when it is set, and Parse reads the same shape back, turning alignment names into
 * enums, fonts through ExFont.Read and borders through Border.Parse. Every colour is written as
 * "#RRGGBB" by ColorToStr, and ExFont keeps its colour in that text form, converting to a WPF
 * Color only when the property is read or set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Linq;
using Contracts;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// A cell style of the workbook (ss:Style), written as the Style element of a template
    /// </summary>
    public class ExStyle : IToXElement
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Parent { get; set; }
        public ExAlignment Alignment { get; set; }
        public ExBackground Background { get; set; }
        public List<Border> Borders { get; set; }
        public ExFont Font { get; set; }

        public XElement ToXElement()
        {
            // ID is always written, as an empty string when unset, so Parse gives "" back rather
            // than null.
            var e = new XElement("Style", new XAttribute("ID", ID ?? ""));
            if (Name != null) e.Add(new XAttribute("Name", Name));
            if (Parent != null) e.Add(new XAttribute("Parent", Parent));
            if (Alignment != null)
            {
                var xAlignment = new XElement("Alignment");
                // The enum names are written (for example Center), and Parse reads them back with
                // Enum.Parse.
                if (Alignment.Horizontal.HasValue) xAlignment.Add(new XAttribute("Horizontal", Alignment.Horizontal.Value));
                if (Alignment.Vertical.HasValue) xAlignment.Add(new XAttribute("Vertical", Alignment.Vertical.Value));
                if (Alignment.WrapText != null) xAlignment.Add(new XAttribute("WrapText", Alignment.WrapText));
                e.Add(xAlignment);
            }
            if (Font != null)
                e.Add(Font.ToXElement());
            // ColorToStr keeps only R, G and B, so any alpha of the background colour is lost on a
            // round trip.
            if (Background != null)
                e.Add(new XElement("Background", new XAttribute("Color", ColorToStr(Background.Color))));
            // An empty Borders list writes no Borders element, so Parse then leaves Borders null
            // instead of empty.
            if (Borders != null && Borders.Count > 0)
            {
                var xBorders = new XElement("Borders");
                foreach (var border in Borders)
                    xBorders.Add(border.ToXElement());
                e.Add(xBorders);
            }
            return e;
        }

        public static ExStyle Parse(XElement e)
        {
            var res = new ExStyle();
            if (e.Attribute("ID") != null) res.ID = e.Attribute("ID").Value;
            if (e.Attribute("Name") != null) res.Name = e.Attribute("Name").Value;
            if (e.Attribute("Parent") != null) res.Parent = e.Attribute("Parent").Value;
            var x = e.Element("Alignment");
            if (x != null)
            {
                res.Alignment = new ExAlignment();
                // Enum.Parse here is case-sensitive and throws on a name the enum does not hold.
                if (x.Attribute("Horizontal") != null) res.Alignment.Horizontal = (HorizontalAlignmentEnum)Enum.Parse(typeof(HorizontalAlignmentEnum), x.Attribute("Horizontal").Value);
                if (x.Attribute("Vertical") != null) res.Alignment.Vertical = (VerticalAlignmentEnum)Enum.Parse(typeof(VerticalAlignmentEnum), x.Attribute("Vertical").Value);
                if (x.Attribute("WrapText") != null) res.Alignment.WrapText = x.Attribute("WrapText").Value;
            }
            x = e.Element("Font");
            if (x != null)
            {
                res.Font = new ExFont();
                // Read stores the Color text as it stands; the next line replaces it through the
                // Color setter, which writes it back in ColorToStr form.
                res.Font.Read(x);
                // A style's colour is checked and kept as "#RRGGBB"
                if (x.Attribute("Color") != null) res.Font.Color = Utils.ColorFromStr(x.Attribute("Color").Value);
            }
            x = e.Element("Background");
            // A Background element without a Color attribute leaves Background null.
            if (x != null && x.Attribute("Color") != null)
                res.Background = new ExBackground { Color = Utils.ColorFromStr(x.Attribute("Color").Value) };
            x = e.Element("Borders");
            if (x != null)
            {
                res.Borders = new List<Border>();
                foreach (var xBorder in x.Elements("Border"))
                    res.Borders.Add(Border.Parse(xBorder));
            }
            return res;
        }

        /// <summary>
        /// "#RRGGBB", the colour form that Utils.ColorFromStr and the report side read
        /// </summary>
        internal static string ColorToStr(Color color)
        {
            // X2 gives each byte two upper-case hex digits: R=156, G=0, B=6 gives "#9C0006".
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
    }

    public class ExAlignment
    {
        // Unset when the workbook gives no value (or one that the enums do not name)
        public HorizontalAlignmentEnum? Horizontal { get; set; }
        public VerticalAlignmentEnum? Vertical { get; set; }
        public string WrapText { get; set; }
    }

    public class ExBackground
    {
        public Color Color { get; set; }
    }

    /// <summary>
    /// Font of a style, and of each formatted run (DataFont), written as a Font element
    /// </summary>
    public class ExFont : IToXElement
    {
        public string FontName { get; set; }
        public int Size { get; set; }
        // Kept as "#RRGGBB", the form the template holds, so that fonts are written and cell runs
        // read without loading WPF's Color
        private string _color;
        public Color? Color
        {
            // Each read converts the stored text anew through Utils.ColorFromStr, so the returned
            // Color is a fresh value and changing it does not change the font.
            get { return _color == null ? (Color?)null : Utils.ColorFromStr(_color); }
            // Setting null clears the colour, and ToXElement then writes no Color attribute.
            set { _color = value.HasValue ? ExStyle.ColorToStr(value.Value) : null; }
        }
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public bool IsUnderline { get; set; }

        /// <summary>
        /// Flags are written only when set, as the report side writes them
        /// </summary>
        public virtual XElement ToXElement()
        {
            var e = new XElement("Font");
            if (_color != null) e.Add(new XAttribute("Color", _color));
            if (FontName != null) e.Add(new XAttribute("FontName", FontName));
            if (IsBold) e.Add(new XAttribute("IsBold", true));
            // A Size of 0 or less counts as unset and is not written.
            if (Size > 0) e.Add(new XAttribute("Size", Size));
            if (IsUnderline) e.Add(new XAttribute("IsUnderline", true));
            if (IsItalic) e.Add(new XAttribute("IsItalic", true));
            return e;
        }

        /// <summary>
        /// Reads what ToXElement writes; the colour as it stands
        /// </summary>
        internal void Read(XElement x)
        {
            // Only attributes that are present are read, so a missing Color, FontName or Size
            // keeps the value the font already had, while a missing flag resets it to false.
            if (x.Attribute("Color") != null) _color = x.Attribute("Color").Value;
            if (x.Attribute("FontName") != null) FontName = x.Attribute("FontName").Value;
            // int.Parse throws on a non-numeric size; bool.Parse accepts only true or false, in
            // any letter case, and throws on anything else.
            if (x.Attribute("Size") != null) Size = int.Parse(x.Attribute("Size").Value);
            IsBold = x.Attribute("IsBold") != null && bool.Parse(x.Attribute("IsBold").Value);
            IsUnderline = x.Attribute("IsUnderline") != null && bool.Parse(x.Attribute("IsUnderline").Value);
            IsItalic = x.Attribute("IsItalic") != null && bool.Parse(x.Attribute("IsItalic").Value);
        }
    }
}
