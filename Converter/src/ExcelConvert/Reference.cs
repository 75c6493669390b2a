/*
 * Points at a value inside an XML document by a dot-separated element path and an optional
 * attribute name, and GetValue reads that value. Without an attribute name it reads the element's
 * text. Parse and ToXElement keep the path and name as attributes of a "Reference" element, and
 * the value found passes through getConvertedValue from BaseArgument.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Contracts;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Ссылка на значение элемента
    /// </summary>
    public class Reference : BaseArgument, IToXElement, IGetValue
    {
        private string _element;
        private string _attribute;

        /// <summary>
        /// Элемет источник
        /// </summary>
        public string Element
        {
            get { return _element; }
            set { _element = value; RaisePropertyChanged("Element"); }
        }

        /// <summary>
        /// Атрибут
        /// </summary>
        public string Attribute
        {
            get { return _attribute; }
            set { _attribute = value; RaisePropertyChanged("Attribute"); }
        }
        public XElement ToXElement()
        {
            var e = new XElement("Reference");
            if (Element != null) e.Add(new XAttribute("Element", Element));
            if (Attribute != null) e.Add(new XAttribute("Attribute", Attribute));
            return e;
        }

        public static Reference Parse(XElement e)
        {
            // The explicit string cast gives null for a missing attribute, so either property may
            // end up null.
            return new Reference { Element = (string)e.Attribute("Element"), Attribute = (string)e.Attribute("Attribute") };
        }

        public object GetValue(XElement root)
        {
            // The path starts below root: Element "Header.Sender" with Attribute "Id" reads Id
            // from the first Sender child of root's first Header child.
            var elements = Element.Split(new[] { "." }, System.StringSplitOptions.RemoveEmptyEntries);
            var currentId = elements.First();
            // First throws InvalidOperationException when no child has the name, so every path
            // segment must exist.
            var currentElement = root.Elements(currentId).First();
            return getValue(currentElement, elements.Skip(1));
        }

        private object getValue(XElement currElement, IEnumerable<string> eItems)
        {
            if (eItems.ToList().Count == 0)
            {
                if (Attribute != null)
                {
                    var attr = currElement.Attribute(Attribute);
                    if (attr != null) return getConvertedValue(attr.Value);
                }
                else
                {
                    return getConvertedValue(currElement.Value);
                }
            }
            else
            {
                var currentId = eItems.First();
                var currentElement = currElement.Elements(currentId).First();
                return getValue(currentElement,eItems.Skip(1));
            }
            // Reached only when the named attribute is missing on the last element.
            return null;
        }
    }
}
