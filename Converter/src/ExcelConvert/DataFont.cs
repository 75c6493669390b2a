using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// One formatted run of rich cell text (Data or Comment), written as a Font element
    /// </summary>
    public class DataFont : ExFont
    {
        public string Value { get; set; }

        public override XElement ToXElement()
        {
            var e = base.ToXElement();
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
                font.Read(x);
                res.Add(font);
            }
            return res;
        }
    }
}
