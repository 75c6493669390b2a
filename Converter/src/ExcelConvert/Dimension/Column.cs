/*
 * Column of a dimension table, written as a "Column" element through TableLine and read back by
 * Parse.
 */
using System.Xml.Linq;
using Contracts;

namespace Converter.ExcelConvert.Dimension
{
    public class Column : TableLine, IToXElement
    {
        private static object __locker = new object();

        public Column()
        {
        }

        public XElement ToXElement()
        {
            return getElement("Column");
        }

        public static Column Parse(XElement e)
        {
            lock (__locker)
            {
                var c = new Column();
                // A missing Number leaves it 0; a non-numeric one makes int.Parse throw
                // FormatException.
                if (e.Attribute("Number") != null) c.Number = int.Parse(e.Attribute("Number").Value);
                foreach (var item in e.Elements("Dimension")) c.Dimensioncollection.Add(Dimension.Parse(item));
                return c;
            }
        }
    }
}
