using System;
using System.Collections.Generic;
using System.Linq;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Параметры таблицы
    /// </summary>
    public class TableInfo
    {
        /// <summary>
        /// Стандартная ширина колонки - 46 пикселей.
        /// </summary>
        public const double DEFAULT_COL_WIDTH = 46.0;

        /// <summary>
        /// Количество колонок, на которое можно увеличить при добавлении новых данных
        /// </summary>
        public int ExpandedColumnCount { get; set; }
        /// <summary>
        /// Количество строк, на которое можно увеличить при добавлении новых данных
        /// </summary>
        public int ExpandedRowCount { get; set; }
        /// <summary>
        /// Ширина колонки по умолчанию
        /// </summary>
        public double? DefaultColumnWidth { get; set; }
        /// <summary>
        /// Высота строки по умолчанию
        /// </summary>
        public double? DefaultRowHeight { get; set; }
        /// <summary>
        /// Ширина колонок
        /// </summary>
        public List<Column> Columns { get; set; }

        /// <summary>
        /// Заполняет отсутствующие колонки
        /// </summary>
        public void FixColumns()
        {
            // A missing default width becomes 46 before the columns are expanded.
            if (DefaultColumnWidth == null)
                DefaultColumnWidth = DEFAULT_COL_WIDTH;

            if (Columns == null)
                return;

            List<Column> expanded = new List<Column>();
            foreach (var column in Columns)
            {
                // A column with no Index is placed right after the ones already placed. When it
                // has a Span, it is written out as Span + 1 columns of its width.
                if (column.Index == null)
                {
                    if (column.Span == null)
                    {
                        Column c = column.Clone();
                        expanded.Add(c);
                        // The index assigned is the 0-based position in the expanded list.
                        c.Index = expanded.IndexOf(c);
                    }
                    else
                        addColumnRange(expanded, column.Span.Value + 1, column.Width);
                }
                else
                {
                    // An indexed column is 1-based. The gap before it is filled with columns that
                    // have no width. For example, Index 5 after 2 placed columns adds 2 blank
                    // columns, and the column itself then sits at position 4. A negative gap adds
                    // nothing.
                    addColumnRange(expanded, column.Index.Value - 1 - expanded.Count, null);
                    if (column.Span != null)
                        addColumnRange(expanded, column.Span.Value + 1, column.Width);
                    else
                    {
                        Column c = column.Clone();
                        expanded.Add(c);
                        c.Index = expanded.IndexOf(c);
                    }
                }
            }
            // The list is padded up to ExpandedColumnCount, but it is never cut down.
            if (ExpandedColumnCount > 0 && expanded.Count < ExpandedColumnCount)
                addColumnRange(expanded, ExpandedColumnCount - expanded.Count, null);
            Columns.Clear();
            Columns.AddRange(expanded);
        }

        /// <summary>
        /// A count of zero or less adds nothing.
        /// </summary>
        private void addColumnRange(List<Column> columns, int count, double? width)
        {
            for (int i = 0; i < count; i++)
            {
                Column c = new Column(i) { Width = width };
                columns.Add(c);
                c.Index = columns.IndexOf(c);
            }
        }

        /// <summary>
        /// Возвращает ширину с учетом колонок и ширины поумолчанию.
        /// </summary>
        /// <param name="index">Индекс колонки.</param>
        /// <param name="span">Размах (количество влиемых на ширину колонок).</param>
        /// <returns>Ширина с учетом колонок и ширины поумолчанию.</returns>
        public double GetColumnWidth(int index, int? span)
        {
            double width = 0.0;
            // When span is null the comparison is false, so the width is 0.
            for (int i = index; i < index + span; i++)
                width += GetColumnWidth(i);
            return width;
        }

        /// <summary>
        /// Возвращает ширину с учетом колонок и ширины поумолчанию.
        /// </summary>
        /// <param name="index">Индекс колонки.</param>
        /// <returns>Ширина с учетом колонок и ширины поумолчанию.</returns>
        public double GetColumnWidth(int index)
        {
            // The index is 0-based and is not checked. An index outside Columns throws.
            if (Columns == null)
                return DefaultColumnWidth ?? DEFAULT_COL_WIDTH;
            else if (Columns[index].Width != null)
                return Columns[index].Width.Value;
            else
            {
                if (DefaultColumnWidth == null)
                    return DEFAULT_COL_WIDTH;
                else
                    return DefaultColumnWidth.Value;
            }
        }
    }
}
