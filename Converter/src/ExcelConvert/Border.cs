/*
 * Models one cell border as three string attributes and converts it to and from a Border XML
 * element. Every Border parse takes one shared static lock, so concurrent parses run one at a
 * time.
 */
using System.Xml.Linq;
using Contracts;
using Shared.Base;

namespace Converter.ExcelConvert
{
    public class Border : BasePropertyChanged, IToXElement
    {
        private static object __locker = new object();

        public string Position { get; set; }
        public string LineStyle { get; set; }
        public string Weight { get; set; }

        public System.Xml.Linq.XElement ToXElement()
        {
            XElement fontElem = new XElement("Border");

            // Null properties are written as empty attributes, so a Border parsed back from this
            // element holds "" rather than null.
            fontElem.Add(new XAttribute("Position", Position ?? ""),
                            new XAttribute("LineStyle", LineStyle ?? ""),
                            new XAttribute("Weight", Weight ?? ""));
            return fontElem;
        }

        public static Border Parse(XElement e)
        {
            lock (__locker)
            {
                Border border = new Border();
                // An absent attribute leaves its property null.
                if (e.Attribute("Position") != null)
                    border.Position = e.Attribute("Position").Value;
                if (e.Attribute("LineStyle") != null)
                    border.LineStyle = e.Attribute("LineStyle").Value;
                if (e.Attribute("Weight") != null)
                    border.Weight = e.Attribute("Weight").Value;

                return border;
            }
        }
    }
}
