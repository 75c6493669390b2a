/*
 * Generic base for collections that keep items of one BaseItemData type in two observable lists,
 * Send and Receive. The constructor creates both lists empty. ToXElement writes an element named
 * by the derived TagName with Send and Receive children, and this is the layout the derived Parse
 * methods read.
 */
using System;
using System.Xml.Linq;
using Converter;
using System.Collections.ObjectModel;

namespace Converter.Data
{
    public abstract class TBaseProperty<T> : BaseItem where T : BaseItemData
    {
        public abstract string TagName { get; }

        private ObservableCollection<T> _send = null;
        public ObservableCollection<T> Send
        {
            get => _send;
            set
            {
                _send = value;
                this.RaisePropertyChanged("Send");
            }
        }

        private ObservableCollection<T> _receive = null;
        public ObservableCollection<T> Receive
        {
            get => _receive;
            set
            {
                _receive = value;
                this.RaisePropertyChanged("Receive");
            }
        }

        public TBaseProperty()
        {
            Send = new ObservableCollection<T>();
            Receive = new ObservableCollection<T>();
        }

        /// <summary>
        /// Send and Receive elements are always written, even when a list is empty or has been set
        /// to null, so the output always has both sections.
        /// </summary>
        public override XElement ToXElement()
        {
            XElement baseXe = new XElement(this.TagName);
            XElement se = new XElement("Send");
            if (this.Send != null) {
                foreach (T s in this.Send)
                    se.Add(s.ToXElement());
            }
            baseXe.Add(se);

            XElement re = new XElement("Receive");
            if(this.Receive != null) {
                foreach (T s in this.Receive)
                    re.Add(s.ToXElement());
            }
            baseXe.Add(re);
            return baseXe;
        }
    }
}
