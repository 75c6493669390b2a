/*
 * Carries sender and receiver names, ids and codes plus a version string for derived data items,
 * each raising a property change when set. addPropertiesToXElement writes these as XML attributes
 * and InitXAttributes reads them back. A subclass therefore calls the first while building its
 * element and the second while parsing one. Cloning is left to subclasses.
 */
using System;
using System.Xml.Linq;
using Shared.Utils;

namespace Converter.Data
{
    public abstract class BaseItemData : BaseItem
    {
        protected string _nameFrom;
        /// <summary>
        /// Наименование отправителя
        /// </summary>
        public string NameFrom
        {
            get { return _nameFrom; }
            set { _nameFrom = value; RaisePropertyChanged("NameFrom"); }
        }

        protected Guid _idFrom;
        /// <summary>
        /// Идентификатор отправителя
        /// </summary>
        public Guid IdFrom
        {
            get { return _idFrom; }
            set { _idFrom = value; RaisePropertyChanged("IdFrom"); }
        }

        protected string _nameTo;
        /// <summary>
        /// Наименование получателя
        /// </summary>
        public string NameTo
        {
            get { return _nameTo; }
            set { _nameTo = value; RaisePropertyChanged("NameTo"); }
        }

        protected Guid _idTo;
        /// <summary>
        /// Идентификатор получателя
        /// </summary>
        public Guid IdTo
        {
            get { return _idTo; }
            set { _idTo = value; RaisePropertyChanged("IdTo"); }
        }

        private string _codeFrom;
        /// <summary>
        /// Код отправителя
        /// </summary>
        public string CodeFrom
        {
            get { return _codeFrom; }
            set { _codeFrom = value; RaisePropertyChanged("CodeFrom"); }
        }

        private string _codeTo;
        /// <summary>
        /// Код получателя
        /// </summary>
        public string CodeTo
        {
            get { return _codeTo; }
            set { _codeTo = value; RaisePropertyChanged("CodeTo"); }
        }

        private string _version;
        public string Version
        {
            get { return _version; }
            set { _version = value; RaisePropertyChanged("Version"); }
        }

        public abstract BaseItemData Clone();

        /// <summary>
        /// Writes only values that are set: null or empty strings and Guid.Empty ids are left out,
        /// so reading such an element back leaves those properties at their defaults.
        /// </summary>
        protected void addPropertiesToXElement(XElement e)
        {
            if (!string.IsNullOrEmpty(NameFrom)) e.Add(new XAttribute("NameFrom", NameFrom));
            // Ids are written with Guid.ToString, the hyphenated form that the Guid constructor in
            // InitXAttributes parses back.
            if (Guid.Empty != IdFrom) e.Add(new XAttribute("IdFrom", IdFrom.ToString()));
            if (!string.IsNullOrEmpty(NameTo)) e.Add(new XAttribute("NameTo", NameTo));
            if (Guid.Empty != IdTo) e.Add(new XAttribute("IdTo", IdTo.ToString()));
            if (!string.IsNullOrEmpty(CodeFrom)) e.Add(new XAttribute("CodeFrom", CodeFrom));
            if (!string.IsNullOrEmpty(CodeTo)) e.Add(new XAttribute("CodeTo", CodeTo));
            if (!string.IsNullOrEmpty(Version)) e.Add(new XAttribute("Version", Version));
        }

        /// <summary>
        /// Only attributes that are present are applied. Absent ones leave the current property
        /// values as they are rather than clearing them, so parsing into a reused object can keep
        /// old values.
        /// </summary>
        public void InitXAttributes(XElement e)
        {
            if (e.Attribute("NameFrom") != null) NameFrom = e.Attribute("NameFrom").Value;
            if (e.Attribute("NameTo") != null) NameTo = e.Attribute("NameTo").Value;
            // The Guid constructor throws FormatException when the attribute text is not a valid
            // Guid.
            if (e.Attribute("IdFrom") != null) IdFrom = new Guid(e.Attribute("IdFrom").Value);
            if (e.Attribute("IdTo") != null) IdTo = new Guid(e.Attribute("IdTo").Value);
            if (e.Attribute("CodeFrom") != null) CodeFrom = e.Attribute("CodeFrom").Value;
            if (e.Attribute("CodeTo") != null) CodeTo = e.Attribute("CodeTo").Value;
            if (e.Attribute("Version") != null) Version = e.Attribute("Version").Value;
        }

        public override XElement ToXElement()
        {
            throw new NotSupportedException();
        }
    }
}
