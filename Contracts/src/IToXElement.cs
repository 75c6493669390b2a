/*
 * Declares a contract for types that can express themselves as an XML element.
 */
using System.Xml.Linq;

namespace Contracts
{
    public interface IToXElement
    {
        XElement ToXElement();
    }
}
