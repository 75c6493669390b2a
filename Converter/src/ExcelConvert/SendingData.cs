/*
 * Pairs an optional sender with an optional receiver and writes both under a "SendingData"
 * element. Each party writes its own element, so Name, Id and Code handling lives in Sender and
 * Receiver.
 */
using System.Xml.Linq;
using Contracts;
using Shared.Base;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Данные отправки
    /// </summary>
    public class SendingData : BasePropertyChanged, IToXElement
    {
        private Sender _sender;

        /// <summary>
        /// Отправитель
        /// </summary>
        public Sender Sender
        {
            get { return _sender; }
            set { _sender = value; RaisePropertyChanged("Sender"); }
        }

        private Receiver _receiver;

        /// <summary>
        /// Получатель
        /// </summary>
        public Receiver Receiver
        {
            get { return _receiver; }
            set { _receiver = value; RaisePropertyChanged("Receiver"); }
        }

        public XElement ToXElement()
        {
            // Sender, when set, comes before Receiver; a null party is left out, so the element
            // may be empty.
            var e = new XElement("SendingData");
            if (Sender != null) e.Add(Sender.ToXElement());
            if (Receiver != null) e.Add(Receiver.ToXElement());
            return e;
        }
    }
}
