/*
 * Reads a Bitmap's EXIF property items into two dictionaries keyed by ExifName: one of raw byte
 * values for numeric tags and one of decoded strings for ASCII tags. The constructor fills both at
 * once from the bitmap's PropertyItems. The indexer searches the same item array directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace Shared.Utils
{
    public class ExifInfo
    {
        public PropertyItem[] PropertyItems { get { return _propItems; } }
        public PropertyItem this[ExifName index] { 
            get { 
                // Returns null when no item has the id; SingleOrDefault throws if two items share
                // it.
                return _propItems.SingleOrDefault(a => a.Id == (int)index); 
            } 
        }
        public Dictionary<ExifName, string> ASCIIValues { get; private set; }
        public Dictionary<ExifName, byte[]> VectorValues { get; private set; }

        private System.Text.Encoding _encoding = null;
        private PropertyItem[] _propItems = null;
        private Bitmap _bmp = null;

        public ExifInfo(Bitmap bmp)
        {
            _encoding = new System.Text.ASCIIEncoding();
            _bmp = bmp;
            _propItems = bmp.PropertyItems;
            ASCIIValues = new Dictionary<ExifName, string>();
            VectorValues = new Dictionary<ExifName, byte[]>();

            fillDictionary();
        }

        private void fillDictionary()
        {
            // The names of the defined enum members are gathered so that ids with no named member
            // can be recognised and skipped below.
            var values = Enum.GetValues(typeof(ExifName));
            var strNames = new List<string>();

            foreach (var i in values)
                strNames.Add(i.ToString());

            foreach (PropertyItem p in _propItems)
            {
                // GDI+ PropertyItem.Type values 1, 3 and 4 are byte, short and long arrays and 2
                // is ASCII; items of any other type, such as rationals, go into neither
                // dictionary.
                switch (p.Type)
                {
                    case 1:
                    case 3:
                    case 4:
                        // Enum.Parse on a numeric string succeeds even when the number has no
                        // named member; ToString then yields the digits, which are not in
                        // strNames, so such tags are skipped.
                        ExifName name = (ExifName)Enum.Parse(typeof(ExifName), p.Id.ToString());
                        if (strNames.Any(a => a == name.ToString()))
                                VectorValues.Add(name, p.Value);
                        break;

                    case 2:
                        // The bytes are decoded as they are, so a terminating zero byte in the tag
                        // stays in the string as a '\0' character.
                        string value = _encoding.GetString(p.Value);
                        ExifName name2 = (ExifName)Enum.Parse(typeof(ExifName), p.Id.ToString());
                        if (strNames.Any(a => a == name2.ToString()))
                                ASCIIValues.Add(name2, value);
                        break;
                }
            }
        }
    }
}
