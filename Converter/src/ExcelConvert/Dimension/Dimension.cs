/*
 * Holds a dimension's SourceId, raises a change notification when it is set, and converts it to
 * and from a "Dimension" XML element: a null SourceId is written as no attribute, and a missing
 * attribute parses back to null.
 */
using System.Xml.Linq;
using Contracts;
using Shared.Base;

namespace Converter.ExcelConvert.Dimension
{
    /// <summary>
    /// Измерение
    /// </summary>
    public class Dimension : BasePropertyChanged, IToXElement
    {
        /// <summary>
        /// One static lock is shared by every Parse call, so parses run one at a time.
        /// </summary>
        private static object __locker = new object();

        private string _sourceId;

        public string SourceId
        {
            get { return _sourceId; }
            set
            {
                _sourceId = value;
                RaisePropertyChanged("SourceId");
            }
        }

        /// <summary>
        /// SourceId is written only when it is set.
        /// </summary>
        public XElement ToXElement()
        {
            return new XElement("Dimension", SourceId != null ? new XAttribute("SourceId", SourceId.ToString()) : null);
        }

        public static Dimension Parse(XElement e)
        {
            lock (__locker)
            {
                var d = new Dimension();
                if (e.Attribute("SourceId") != null) d.SourceId = e.Attribute("SourceId").Value;
                return d;
            }
        }
    }
}
