/*
 * Holds one contact value with an optional data type, compares items by both fields and writes
 * them as XML. Key joins the two fields for hashing in BaseContactDataComparer.
 */
using System;
using System.Xml.Linq;

namespace Converter.Data
{
    public class BaseContactData : BaseItem
    {
        protected string _value;
        protected string _dataType;
        /// <summary>
        /// Subclasses must override this with the XML element name; otherwise ToXElement throws
        /// NotSupportedException.
        /// </summary>
        protected virtual string _nodeType { get { throw new NotSupportedException(); } }

        public string Value
        {
            get { return _value; }
            set { _value = value; RaisePropertyChanged("Value"); }
        }

        public string DataType
        {
            get { return _dataType; }
            set { _dataType = value; RaisePropertyChanged("DataType"); }
        }

        /// <summary>
        /// Nulls count as empty, so Value "a" with DataType null gives the same Key "a" as DataType
        /// "".
        /// </summary>
        public string Key { get { return String.Format("{0}{1}", Value ?? "", DataType ?? ""); } }

        public override XElement ToXElement()
        {
            var e = new XElement(_nodeType);
            e.Value = Value ?? "";
            if (!String.IsNullOrEmpty(DataType)) e.Add(new XAttribute("DataType", DataType ?? ""));
            return e;
        }

        public virtual BaseContactData Clone()
        {
            throw new NotSupportedException();
        }

        public override bool Equals(object obj)
        {
            var o = obj as BaseContactData;
            if (o == null) return false;
            return Value == o.Value && DataType == o.DataType;
        }

        public virtual void Merge(BaseContactData item)
        {
            // Each field is assigned only when it differs, so PropertyChanged fires only for real
            // changes.
            if (Value != item.Value) Value = item.Value;
            if (DataType != item.DataType) DataType = item.DataType;
        }
    }
}
