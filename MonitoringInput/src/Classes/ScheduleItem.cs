using System;

namespace MonitoringInput.Classes
{
    /// <summary>
    /// Правило запуска резервного копирования
    /// </summary>
    [Serializable]
    public class ScheduleItem
    {
        /// <summary>
        /// Когда запускать: при каждом старте, при первом старте за день или через интервал
        /// </summary>
        public ScheduleEnum RunAt { get; set; }

        /// <summary>
        /// Интервал в днях (только для ScheduleEnum.Interval)
        /// </summary>
        public int Day { get; set; }
    }
}
