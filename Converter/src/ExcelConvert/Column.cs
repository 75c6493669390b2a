using Contracts;
using Converter.Support;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Информация о колонке EXCEL
    /// </summary>
    public class Column
    {
        /// <summary>
        /// Номер колонки
        /// </summary>
        public int? Index { get; set; }
        /// <summary>
        /// Шириной колонки
        /// </summary>
	    public double? Width { get; set; }
        /// <summary>
        /// Индекс объединения для столбцов. если 0 - элемент не объединяется с другими
        /// </summary>
        public int? Span { get; set; }

	    public Column()
		{

		}

        /// <summary>
        /// Only the index is set. Width and Span stay null.
        /// </summary>
        public Column(int index)
        {
            Index = index;
        }

        /// <summary>
        /// Copies all three nullable fields into a new column, so changes to the copy leave this
        /// one untouched.
        /// </summary>
        public Column Clone()
		{
            return new Column()
            {
                Index = Index,
                Width = Width,
                Span = Span
            };
		}
	    
    }
}
