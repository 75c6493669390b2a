/*
 * Common base of Sender and Receiver holding a name, a Guid id and a code, each raising a property
 * change when set. Subclasses supply ToXElement with their own element name.
 */
using System;
using System.Xml.Linq;
using Contracts;
using Shared.Base;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Отправитель/получатель
    /// </summary>
    public abstract class Transmitter : BasePropertyChanged, IToXElement
    {
        private string _name;
        /// <summary>
        /// Наименование
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged("Name"); }
        }

        private Guid _id;
        /// <summary>
        /// ID отправителя
        /// </summary>
        public Guid Id
        {
            get { return _id; }
            // Id starts as Guid.Empty, and the Sender and Receiver writers output it even then.
            set { _id = value; RaisePropertyChanged("Id"); }
        }

        private string _code;
        public string Code
        {
            get { return _code; }
            set
            {
                _code = value;
                RaisePropertyChanged("Code");
            }
        }

        public abstract XElement ToXElement();
    }
}
