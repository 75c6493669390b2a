/*
 * Email contact entry built on BaseContactData that reports node type "Email". Clone copies Value
 * and DataType, and Parse reads an Email back from XML, taking the element text as the address.
 */
using System;
using System.Xml.Linq;

namespace Converter.Data
{
    public class Email : BaseContactData
    {
        protected override string _nodeType
        {
            get
            {
                return "Email";
            }
        }

        public Email() : base() { }

        public Email(string value):this()
        {
            Value = value;
        }

        public Email(string value, string dataType):this()
        {
            Value = value;
            DataType = dataType;
        }

        public override BaseContactData Clone()
        {
            return new Email()
            {
                Value = Value,
                DataType = DataType
            };
        }

        private readonly static object __locker = new object();
        /// <summary>
        /// Hides the base Parse with new. The lock on a static object private to Email lets only
        /// one Email.Parse run at a time. A missing DataType attribute leaves DataType unset.
        /// </summary>
        public static new Email Parse(XElement e)
        {
            lock (__locker)
            {
                Email res = new Email();
                res.Value = e.Value;
                if (e.Attribute("DataType") != null)
                    res.DataType = e.Attribute("DataType").Value;
                return res;
            }
        }
    }
}
