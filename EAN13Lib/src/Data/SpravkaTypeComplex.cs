/*
 * Packs the certificate's recipient, kind and scope into one two-digit decimal number for the
 * fourth barcode and unpacks it again. GetData builds the first digit from the recipient and kind
 * bits and the second from the scope flags, and Parse reverses this.
 */
using System;

namespace EAN13Lib.Data
{
    /// <summary>
    /// Составной тип справки
    /// </summary>
    public class SpravkaTypeComplex
    {
        /// <summary>
        /// Справка для
        /// </summary>
        public DocDestination DocDestination { get; set; }

        /// <summary>
        /// Правильная/Условная
        /// </summary>
        public DocType DocType { get; set; }

        /// <summary>
        /// Можно использовать в
        /// </summary>
        public DocScope DocScope { get; set; }

        public SpravkaTypeComplex()
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="docDestination">Справка для</param>
        /// <param name="docType">Правильная/Условная</param>
        /// <param name="docScope">Можно использовать в</param>
        public SpravkaTypeComplex(DocDestination docDestination, DocType docType, DocScope docScope)
        {
            this.DocDestination = docDestination;
            this.DocType = docType;
            this.DocScope = docScope;
        }

        /// <summary>
        /// The first digit holds DocDestination in bits 0–1 and DocType in bit 2, so it ranges 0–6.
        /// The second digit is the DocScope flags, 0–7. Example: Child (2), Usually (4 after the
        /// shift) and InCompany|Candidate (3) give "63", so the result is 63.
        /// </summary>
        internal byte GetData()
        {
            int d1 = (int)DocDestination;

            int dt = (byte)DocType;
            dt <<= 2;

            d1 |= dt;

            int ds = (int)DocScope;

            // When the first digit is zero the text is "0N", and byte.Parse returns a single-digit
            // value; Parse puts the leading zero back by padding.
            string ret = string.Format("{0}{1}", d1.ToString(), ds.ToString());
            return byte.Parse(ret);
        }

        internal static SpravkaTypeComplex Parse(byte data)
        {
            SpravkaTypeComplex ret = new SpravkaTypeComplex();
            // Padding keeps the first digit at index 0 for values under 10. For example, 5 becomes
            // "05": MySelft, Specify, InCompany|Other.
            string ps = data.ToString().PadLeft(2, '0');

            byte d1 = byte.Parse(ps.Substring(0, 1));

            ret.DocDestination = (DocDestination)(d1 & (byte)0x3);
            ret.DocType = (DocType)((d1 & (byte)0x4) >> 2);

            byte dd2 = byte.Parse(ps.Substring(1, 1));

            ret.DocScope = DocScope.None;
            // Only the three known flag bits are copied, so the 0x8 bit of a second digit 8 or 9
            // is dropped.
            if ((dd2 & (byte)0x1) > 0)
                ret.DocScope |= DocScope.InCompany;
            if ((dd2 & (byte)0x2) > 0)
                ret.DocScope |= DocScope.Candidate;
            if ((dd2 & (byte)0x4) > 0)
                ret.DocScope |= DocScope.Other;
            
            return ret;
        }

        public override bool Equals(object obj)
        {
            var str = obj as SpravkaTypeComplex;
            if (str == null)
                return false;

            return str.DocDestination == this.DocDestination
                && str.DocScope == this.DocScope
                && str.DocType == this.DocType;
        }
    }
}

namespace EAN13Lib
{
    /// <summary>
    /// Для кого
    /// </summary>
    public enum DocDestination
    {
        MySelft = 0x0,
        WifeOrHusband = 0x1,
        Child = 0x2,
    }

    /// <summary>
    /// Правильная/Условная
    /// </summary>
    public enum DocType
    {
        Specify = 0x0,
        Usually = 0x1,
    }

    /// <summary>
    /// Можно использовать только в
    /// </summary>
    [Flags]
    public enum DocScope
    {
        None = 0x0,
        InCompany = 0x1,
        Candidate = 0x2,
        Other = 0x4,
    }
}
