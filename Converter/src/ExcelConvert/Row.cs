using Contracts;
using Converter.Support;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Информация о строке EXCEL
    /// </summary>
	public class Row
	{
        /// <summary>
        /// Номер строки
        /// </summary>
		public int? Index { get; set; }
        /// <summary>
        /// Высота строки
        /// </summary>
		public double? Height { get; set; }
        /// <summary>
        /// Индекс объединения для строк. если 0 - элемент не объединяется с другими
        /// </summary>
		public int? Span { get; set; }
        /// <summary>
        /// Невидимое значение ячейки. (?)
        /// </summary>
		public int? HideMark { get; set; }

        public Row()
		{

		}

        /// <summary>
        /// The index may itself be null. All other fields start as null.
        /// </summary>
        public Row(int? index)
        {
            Index = index;
        }

		/// <summary>
		/// Copies all four nullable fields into a new row, so edits to the copy do not affect this
		/// row.
		/// </summary>
		public Row Clone()
		{
			return new Row()
            {
                Index = Index,
                Height = Height,
                Span = Span,
                HideMark = HideMark
            };
		}
	}
}
