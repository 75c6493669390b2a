using System.Collections.Generic;
using System.Xml.Linq;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Content of a cell: plain text or a list of formatted runs (DataFont), and its Excel type
    /// </summary>
    public class Data : BaseData
    {
        public TypeEnum Type { get; set; }

        public override XElement ToXElement()
        {
            var e = new XElement("Data", new XAttribute("Type", Type));
            if (Value is string)
                e.Value = Value as string;
            else if (Value is List<DataFont>)
                foreach (var value in Value as List<DataFont>)
                    e.Add(value.ToXElement());
            return e;
        }
    }
}
