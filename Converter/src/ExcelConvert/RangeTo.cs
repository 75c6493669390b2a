/*
 * Range written as a "RangeTo" element; everything else comes from Range.
 */
using System.Xml.Linq;

namespace Converter.ExcelConvert
{
    public class RangeTo : Range
    {
        public override XElement ToXElement()
        {
            return new XElement("RangeTo", Value);
        }
    }
}
