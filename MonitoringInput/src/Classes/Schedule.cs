using System;

namespace MonitoringInput.Classes
{
    /// <summary>
    /// Расписание автоматического резервного копирования данных.
    /// Хранится BackupRestoreHelper.SaveConfig().
    /// </summary>
    [Serializable]
    public class Schedule
    {
        /// <summary>
        /// Автоматическое резервное копирование включено
        /// </summary>
        public bool IsOn { get; set; }

        /// <summary>
        /// Правило запуска
        /// </summary>
        public ScheduleItem ScheduleItem { get; set; }
    }
}
