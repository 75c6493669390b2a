using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Contracts;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Conditional formatting of a range of a sheet
    /// </summary>
    public class ConditionalFormatting : IToXElement
    {
        public Range Range { get; set; }
        public List<Condition> Conditions { get; set; }

        public XElement ToXElement()
        {
            var e = new XElement("ConditionalFormatting");
            if (Range != null) e.Add(Range.ToXElement());
            if (Conditions != null)
                foreach (var condition in Conditions)
                    e.Add(condition.ToXElement());
            return e;
        }

        /// <summary>
        /// Reads what ToXElement writes: the range and each condition with its value and format
        /// </summary>
        public static ConditionalFormatting Parse(XElement e)
        {
            return new ConditionalFormatting
            {
                Range = e.Element("Range") != null ? new Range { Value = e.Element("Range").Value } : null,
                Conditions = e.Elements("Condition").Select(c => new Condition
                {
                    Value = (string)c.Element("Value"),
                    Format = c.Element("Format") != null ? new Format { Style = (string)c.Element("Format").Attribute("Style") } : null
                }).ToList()
            };
        }
    }

    /// <summary>
    /// A condition (formula) and the format that applies when it holds
    /// </summary>
    public class Condition : IToXElement
    {
        public string Value { get; set; }
        public Format Format { get; set; }

        public XElement ToXElement()
        {
            var e = new XElement("Condition", new XElement("Value", Value ?? ""));
            if (Format != null) e.Add(Format.ToXElement());
            return e;
        }
    }

    public class Format : IToXElement
    {
        // CSS-like style of the workbook, e.g. "color:#9C0006;background:#FFC7CE"
        public string Style { get; set; }

        /// <summary>
        /// Only the background declaration is written when there is one, because the report side
        /// reads Style as "background:colour"
        /// </summary>
        public XElement ToXElement()
        {
            var style = (Style ?? "").Split(';').Select(a => a.Trim()).FirstOrDefault(a => a.StartsWith("background:"));
            return new XElement("Format", new XAttribute("Style", style ?? Style ?? ""));
        }
    }
}
