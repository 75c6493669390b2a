/*
 * Defines a phone contact holding a Value string and an optional DataType, which can be read from
 * an XML element whose text is the number. It also defines a comparer so that phones can be used
 * as keys in hashed collections.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Converter.Data
{
    /// <summary>
    /// Телефон
    /// </summary>
    public class Phone : BaseContactData
    {
        private static object __locker = new object();

        protected override string _nodeType
        {
            get
            {
                return "Phone";
            }
        }
        public Phone()
        {
        }
        public Phone(string value)
        {
            Value = value;
        }
        public Phone(string value, string dataType)
        {
            Value = value;
            DataType = dataType;
        }

        public override BaseContactData Clone()
        {
            return new Phone()
            {
                Value = Value,
                DataType = DataType
            };
        }

        public static Phone Parse(XElement e)
        {
            lock (__locker)
            {
                // The element's text becomes Value; a missing DataType attribute leaves DataType
                // unset.
                Phone res = new Phone() { Value = e.Value };
                if (e.Attribute("DataType") != null)
                    res.DataType = e.Attribute("DataType").Value;
                return res;
            }
        }
    }

    public class PhoneComparer : IEqualityComparer<Phone>
    {
        #region IEqualityComparer<Phone> Members

        public bool Equals(Phone x, Phone y)
        {
            // Equality is delegated to x.Equals, so a null x throws.
            return x.Equals(y);
        }

        public int GetHashCode(Phone obj)
        {
            // Hashes Key with DJBHash over its full length; casting the uint result to int can
            // give a negative number, which is acceptable for a hash code.
            return (int)Shared.Utils.HashMethods.DJBHash(obj.Key, (uint)obj.Key.Length );
        }
        #endregion
    }
}
