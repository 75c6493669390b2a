/*
 * Row of a dimension table, the counterpart of Column: written as a "Row" element through
 * TableLine and read back by Parse.
 */
using System.Xml.Linq;
using Contracts;

namespace Converter.ExcelConvert.Dimension
{
    public class Row : TableLine, IToXElement
    {
        private static object __locker = new object();

        public Row()
        {
        }

        public XElement ToXElement()
        {
            return getElement("Row");
        }

        public static Row Parse(XElement e)
        {
            lock (__locker)
            {
                var r = new Row();
                // Number stays 0 when the attribute is missing.
                if (e.Attribute("Number") != null) r.Number = int.Parse(e.Attribute("Number").Value);
                foreach (var item in e.Elements("Dimension")) r.Dimensioncollection.Add(Dimension.Parse(item));
                return r;
            }
        }
    }
}
