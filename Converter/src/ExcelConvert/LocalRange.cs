using System;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Четырехугольник (таблица) в котором содержатся данные
    /// </summary>
    public class LocalRange
    {
        /// <summary>
        /// Ячейка начала таблицы содержащей данные
        /// </summary>
        public Cell StartCell { get; set; }

        /// <summary>
        /// Ячейка конца таблицы содержащей данные
        /// </summary>
        public Cell StopCell { get; set; }

        /// <summary>
        /// Уменьшает индекс
        /// </summary>
        public void DecreaseIndex()
        {
            // Each branch changes the Cell that the property already holds, so the decrease is
            // seen by every other holder of that Cell.
            Cell c;

            // Only coordinates that are set are decreased; an unset column or row stays unset.
            if (StartCell.Col != null)
            {
                c = StartCell;
                c.Col = c.Col - 1;
            }

            if (StartCell.Row != null)
            {
                c = StartCell;
                c.Row = c.Row - 1;
            }

            if (StopCell.Col != null)
            {
                c = StopCell;
                c.Col = c.Col - 1;
            }

            if (StopCell.Row != null)
            {
                c = StopCell;
                c.Row = c.Row - 1;
            }
        }

        /// <summary>
        /// Возвращает строковое представление диапозона
        /// </summary>
        /// <returns>Строковое представление диапозона</returns>
        public string GetStringValue()
        {
            // A single cell is written without a colon. For example, A1:A1 gives "A1", and A1:B3
            // gives "A1:B3".
            return (StartCell.Equals(StopCell)) ? StartCell.ToString() : string.Format("{0}:{1}", StartCell, StopCell);
        }

        private static object __locker = new object(); // лок для хранения данных в статике

        /// <summary>
        /// Из строки возвращает таблицу по умолчанию
        /// </summary>
        /// <returns>Таблица</returns>
        public static LocalRange Parse(string str)
        {
            // Parsing is serialized by a static lock, so only one thread at a time parses ranges.
            lock (__locker)
            {
                if (string.IsNullOrEmpty(str))
                    return null;
                LocalRange lr = new LocalRange();

                // Empty pieces are dropped, so "A1:" and ":A1" are read as the single cell A1.
                var g = str.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                if (g.Length == 2)
                {
                    lr.StartCell = Cell.Parse(g[0]);
                    lr.StopCell = Cell.Parse(g[1]);
                }
                else if (g.Length == 1)
                {
                    lr.StartCell = Cell.Parse(g[0]);
                    // A single-cell range gets a copy of its start cell, so a later DecreaseIndex
                    // call changes each end once and not twice.
                    lr.StopCell = lr.StartCell.Clone();
                }
                else
                {
                    // Input with more than one colon-separated cell is rejected, for example
                    // "A1:B2:C3".
                    throw new InvalidOperationException(string.Format("Invalid range format {0}", str));
                }
                return lr;
            }
        }
    }
}
