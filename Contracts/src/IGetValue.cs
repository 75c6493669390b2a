using System.Xml.Linq;

namespace Contracts
{
    public interface IGetValue
    {
        /// <summary>
        /// Returns the value of the part evaluated against the XML root of a template or report.
        /// </summary>
        object GetValue(XElement root);
    }
}
