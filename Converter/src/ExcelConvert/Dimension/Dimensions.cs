/*
 * Groups the column and row lines of a dimension table and converts them to and from a
 * "Dimensions" element with "Columns" and "Rows" children. Each line is written and parsed by its
 * own Column or Row type, so this class only walks the two collections in order.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Contracts;
using Shared.Base;

namespace Converter.ExcelConvert.Dimension
{
    /// <summary>
    /// Измерения
    /// </summary>
    public class Dimensions : BasePropertyChanged, IToXElement
    {
        private static object __locker = new object();

        #region Properties
        private ObservableCollection<Column> _columnCollection;
        public ObservableCollection<Column> ColumnCollection
        {
            get { return _columnCollection; }
            set { _columnCollection = value; RaisePropertyChanged("ColumnCollection"); }
        }

        private ObservableCollection<Row> _rowCollection;
        /// <summary>
        /// Строки измерений
        /// </summary>
        public ObservableCollection<Row> RowCollection
        {
            get { return _rowCollection; }
            set { _rowCollection = value; RaisePropertyChanged("RowCollection"); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Both collections start empty, so ToXElement and Parse can add to them without null
        /// checks.
        /// </summary>
        public Dimensions()
        {
            ColumnCollection = new ObservableCollection<Column>();
            RowCollection = new ObservableCollection<Row>();
        }
        #endregion

        public XElement ToXElement()
        {
            var e = new XElement("Dimensions");
            var eColumns = new XElement("Columns");
            var eRows = new XElement("Rows");
            foreach (var c in ColumnCollection) eColumns.Add(c.ToXElement());
            foreach (var row in RowCollection) eRows.Add(row.ToXElement());
            // Both child elements are always written, even when their collections are empty.
            e.Add(eColumns);e.Add(eRows);
            return e;
        }

        public static Dimensions Parse(XElement e)
        {
            lock (__locker)
            {
                var d = new Dimensions();
                // A missing Columns or Rows element is accepted and leaves that collection empty.
                // Child elements other than Column or Row are ignored.
                if (e.Element("Columns") != null)
                {
                    foreach (var eColumn in e.Element("Columns").Elements("Column"))
                        d.ColumnCollection.Add(Column.Parse(eColumn));
                }
                if (e.Element("Rows") != null)
                {
                    foreach (var eRow in e.Element("Rows").Elements("Row"))
                        d.RowCollection.Add(Row.Parse(eRow));
                }
                return d;
            }
        }
    }
}
