/*
 * Turns a comment's value into a Comment XML element: a string becomes its text, and a
 * List<DataFont> becomes one child element per font, in list order.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Converter.ExcelConvert
{
    public class Comment : BaseData
    {
        public override System.Xml.Linq.XElement ToXElement()
        {
            XElement fontElem = new XElement("Comment");

            if (Value == null)
                return fontElem;

            // Any other value type is ignored, leaving the element empty.
            if (Value is string)
                fontElem.Value = Value as string;
            else if (Value is List<DataFont>)
            {
                var listValue = Value as List<DataFont>;
                foreach (var value in listValue)
                    fontElem.Add(value.ToXElement());
            }

            return fontElem;
        }
    }
}
