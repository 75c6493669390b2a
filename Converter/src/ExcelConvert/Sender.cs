/*
 * Sender side of sending data, mirroring Receiver but under a "Sender" element with the same Name,
 * Id and Code attributes.
 */
using System;
using System.Xml.Linq;

namespace Converter.ExcelConvert
{
    public class Sender : Transmitter
    {
        private static object __locker = new object();

        /// <summary>
        /// Id is always written, even when it is Guid.Empty; Code only when it is set.
        /// </summary>
        public override XElement ToXElement()
        {
            var e = new XElement("Sender");
            // Only null values are skipped here, so an empty Name or Code round-trips as an empty
            // attribute.
            if (Name != null) e.Add(new XAttribute("Name", Name));
            e.Add(new XAttribute("Id", Id));
            if (Code != null) e.Add(new XAttribute("Code", Code));
            return e;
        }

        public static Sender Parse(XElement e)
        {
            lock (__locker)
            {
                var s = new Sender();
                if (e.Attribute("Name") != null) s.Name = e.Attribute("Name").Value;
                // Without an Id attribute the Guid stays empty; a value that is not a Guid makes
                // the constructor throw FormatException.
                if (e.Attribute("Id") != null) s.Id = new Guid(e.Attribute("Id").Value);
                if (e.Attribute("Code") != null) s.Code = e.Attribute("Code").Value;
                return s;
            }
        }
    }
}
