/*
 * Shared base for dimension table columns and rows: a line number plus its list of dimensions,
 * both with change notification. It also holds the helper that Column and Row call to write
 * themselves.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Contracts;
using Shared.Base;

namespace Converter.ExcelConvert.Dimension
{
    public abstract class TableLine : BasePropertyChanged
    {
        #region Properies
        protected int _number;

        /// <summary>
        /// Номер колонки/строки
        /// </summary>
        public int Number
        {
            get { return _number; }
            set
            {
                _number = value;
                RaisePropertyChanged("Number");
            }
        }

        protected ObservableCollection<Dimension> _dimensioncollection;
        /// <summary>
        /// Измерения
        /// </summary>
        public ObservableCollection<Dimension> Dimensioncollection
        {
            get { return _dimensioncollection; }
            set
            {
                _dimensioncollection = value;
                RaisePropertyChanged("Dimensioncollection");
            }
        }
        #endregion

        /// <summary>
        /// Writes the number and the dimensions, under the given element name.
        /// </summary>
        protected XElement getElement(string name)
        {
            // Number is always written, including 0, and each dimension follows as a child element
            // in collection order.
            var e = new XElement(name, new XAttribute("Number", Number));
            foreach (var item in Dimensioncollection) e.Add(item.ToXElement());
            return e;
        }

        /// <summary>
        /// getElement needs a non-null collection, so the constructor creates one; setting it to
        /// null through the property would make getElement throw.
        /// </summary>
        public TableLine()
        {
            Dimensioncollection = new ObservableCollection<Dimension>();
        }
    }
}
