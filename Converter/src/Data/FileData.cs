/*
 * File record holding a checksum, a size and a bare file name, written to and read from a FileData
 * element whose three values are all attributes. Clone copies those three properties.
 */
using System;
using System.Xml.Linq;

namespace Converter.Data
{
    /// <summary>
    /// Данные о файле фцс
    /// </summary>
    public class FileData : BaseItem
    {
        /// <summary>
        /// Контрольная сумма
        /// </summary>
        public uint FileCheckSum { get; set; }
        /// <summary>
        /// Размер файла
        /// </summary>
        public Int64 FileSize { get; set; }
        /// <summary>
        /// Имя файла - только имя, без пути - для определения кодировки
        /// </summary>
        public string FileName { get; set; }

        public FileData Clone()
        {
            return new FileData()
            {
                FileCheckSum = FileCheckSum,
                FileName = FileName,
                FileSize = FileSize
            };
        }

        /// <summary>
        /// FileName must not be null here, since XAttribute rejects a null value. The numbers are
        /// written in their invariant string form.
        /// </summary>
        public override XElement ToXElement()
        {
            var el = new XElement("FileData");
            el.Add(new XAttribute("FileCheckSum", FileCheckSum));
            el.Add(new XAttribute("FileSize", FileSize));
            el.Add(new XAttribute("FileName", FileName));
            return el;
        }

        private readonly static object __locker = new object();
        public static FileData Parse(XElement e)
        {
            lock (__locker)
            {
                FileData res = new FileData();
                // All three attributes are required: a missing one fails on .Value. Text that is
                // not a number in range, such as a negative FileCheckSum, makes the Parse call
                // throw.
                res.FileCheckSum = UInt32.Parse(e.Attribute("FileCheckSum").Value);
                res.FileSize = Int64.Parse(e.Attribute("FileSize").Value);
                res.FileName = e.Attribute("FileName").Value;
                return res;
            }
        }
    }
}
