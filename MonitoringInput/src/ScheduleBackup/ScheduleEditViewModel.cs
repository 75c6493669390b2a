/*
 * Backs the dialog that edits the automatic backup schedule kept on the BackupRestoreHelper
 * singleton. The constructor copies the stored schedule into an on/off flag, a day interval and
 * three mode flags. If no schedule is stored, it uses the defaults "off" and "every start". Each
 * mode setter clears the other two modes when it is set to true, so at most one mode is on at a
 * time. OkCommand confirms with the user, builds a new Schedule from the flags, stores and saves
 * it, and closes the owner window. CancelCommand closes the window without touching the singleton.
 */
using System;
using Shared.Base;
using Shared.Command;
using System.Windows;
using MonitoringInput.Classes;

namespace MonitoringInput.ScheduleBackup
{
    /// <summary>
    /// Представление данных редактирования расписания для
    /// автоматического резформирования резервных копий
    /// </summary>
    /// <seealso cref="ScheduleEditWindow"/>
    public class ScheduleEditViewModel : BasePropertyChanged
    {
        #region private ScheduleEditWindow _owner ...
        /// <summary>
        /// Window that both commands close; it is set once in the constructor and used only for
        /// Close.
        /// </summary>
        private ScheduleEditWindow _owner;
        #endregion

        #region public bool IsEnabledIntervalDay ...
        /// <summary>
        /// Признак доступности ввода интервала времени для
        /// выбранного режима резервного хранения данных
        /// </summary>
        public bool IsEnabledIntervalDay
        {
            // Derived value, for example IsScheduleOn true with IsInterval false gives false. It
            // has no backing field, so the IsScheduleOn and IsInterval setters raise its change
            // notification for it.
            get { return IsScheduleOn && IsInterval; }
        }
        #endregion

        #region public bool IsScheduleOn ...
        private bool _isScheduleOn;
        /// <summary>
        /// Доступно резервное хранение
        /// </summary>
        public bool IsScheduleOn
        {
            get { return _isScheduleOn; }
            set
            {
                _isScheduleOn = value;
                // There is no equality guard here, so every assignment notifies. It also announces
                // IsEnabledIntervalDay because that value reads this flag.
                RaisePropertyChanged("IsScheduleOn", "IsEnabledIntervalDay");
            }
        }
        #endregion

        #region public bool IsEveryStart ...
        private bool _isEveryStart;
        /// <summary>
        /// Резервное хранение данных при старте программы
        /// </summary>
        public bool IsEveryStart
        {
            get { return _isEveryStart; }
            set
            {
                // The guard ends the chain of mutual setter calls. A nested call only sets another
                // flag to false, and a false value clears nothing, so there is no recursion.
                if (_isEveryStart == value)
                    return;
                _isEveryStart = value;
                RaisePropertyChanged("IsEveryStart");
                // Radio-group rule: turning this mode on turns the other two off. Setting it to
                // false leaves the others alone, so all three can end up false.
                if (IsEveryStart)
                {
                    IsEveryDay = false;
                    IsInterval = false;
                }
            }
        }
        #endregion

        #region public bool IsEveryDay ...
        private bool _isEveryDay;
        /// <summary>
        /// Резервное хранение данных при первом старте программы
        /// за рабочий день
        /// </summary>
        public bool IsEveryDay
        {
            get { return _isEveryDay; }
            set
            {
                if (_isEveryDay == value)
                    return;
                _isEveryDay = value;
                RaisePropertyChanged("IsEveryDay");
                // Same exclusive rule as IsEveryStart: only a true value clears the other two
                // modes.
                if (IsEveryDay)
                {
                    IsEveryStart = false;
                    IsInterval = false;
                }
            }
        }
        #endregion

        #region public bool IsInterval ...
        private bool _isInterval;
        /// <summary>
        /// Резервное хранение данных и некоторый интервал дней
        /// </summary>
        public bool IsInterval
        {
            get { return _isInterval; }
            set
            {
                if (_isInterval == value)
                    return;
                _isInterval = value;
                // Interval is the only mode that IsEnabledIntervalDay depends on, so it is the
                // only mode setter that re-announces it.
                RaisePropertyChanged("IsInterval", "IsEnabledIntervalDay");
                if (IsInterval)
                {
                    IsEveryStart = false;
                    IsEveryDay = false;
                }
            }
        }
        #endregion

        #region public int IntervalDay ...
        private int _intervalDay;
        /// <summary>
        /// Некоторый интервал дней
        /// </summary>
        public int IntervalDay
        {
            get { return _intervalDay; }
            set
            {
                // No range check: zero or negative values are stored and later saved as Day in
                // interval mode.
                _intervalDay = value;
                RaisePropertyChanged("IntervalDay");
            }
        }
        #endregion

        #region public DateTime? LastBackupCreated {get;}
        /// <summary>
        /// Дата и время последнего резервного сохранения данных
        /// </summary>
        public DateTime? LastBackupCreated
        {
            // Read live from the singleton on each get; nothing here raises a change notification
            // for it.
            get { return BackupRestoreHelper.Instance.LastBackupExecuted; }
        }
        #endregion

        #region public DelegateCommand OkCommand {get; set;}
        public DelegateCommand OkCommand { get; set; }

        private void onOkCommand(object data)
        {
            // Yes is the default button; only an explicit No aborts the save.
            MessageBoxResult r = MessageBox.Show("Вы уверены, что хотите сохранить расписание?",
                "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
            if (r == MessageBoxResult.No)
                return;
            // The stored schedule is replaced by a new object, not edited in place. When no mode
            // flag is true, RunAt keeps its default value.
            Schedule schedule = new Schedule();
            schedule.IsOn = IsScheduleOn;
            schedule.ScheduleItem = new ScheduleItem();
            // At most one flag can be true thanks to the setters. Day is copied only in interval
            // mode, so other modes save the default Day.
            if (IsEveryDay)
                schedule.ScheduleItem.RunAt = ScheduleEnum.EveryFirstDay;
            else if (IsInterval)
            {
                schedule.ScheduleItem.RunAt = ScheduleEnum.Interval;
                schedule.ScheduleItem.Day = IntervalDay;
            }
            else if (IsEveryStart)
                schedule.ScheduleItem.RunAt = ScheduleEnum.EveryStart;
            // The schedule must be assigned before SaveConfig so that the new schedule is the one
            // written. The window closes only after the save returns.
            BackupRestoreHelper.Instance.Schedule = schedule;
            BackupRestoreHelper.Instance.SaveConfig();
            _owner.Close();
        }

        /// <summary>
        /// Always true, so the OK button is never disabled by the command.
        /// </summary>
        private bool canOkCommand(object data)
        {
            return true;
        }
        #endregion

        #region public DelegateCommand CancelCommand {get; set;}
        public DelegateCommand CancelCommand { get; set; }

        private void onCancelCommand(object data)
        {
            _owner.Close();
        }
        #endregion

        #region public ScheduleEditViewModel(ScheduleEditWindow owner)
        public ScheduleEditViewModel(ScheduleEditWindow owner)
        {
            _owner = owner;
            // Commands are created before the flags are loaded from the stored schedule.
            OkCommand = new DelegateCommand(new Action<object>(onOkCommand), new Func<object, bool>(canOkCommand));
            CancelCommand = new DelegateCommand(new Action<object>(onCancelCommand), null);
            BackupRestoreHelper h = BackupRestoreHelper.Instance;
            // With a stored schedule whose RunAt matches none of the three cases, all mode flags
            // stay false and IntervalDay stays 0.
            if (h.Schedule != null)
            {
                IsScheduleOn = h.Schedule.IsOn;
                if (h.Schedule.ScheduleItem.RunAt == ScheduleEnum.EveryFirstDay)
                    IsEveryDay = true;
                else if (h.Schedule.ScheduleItem.RunAt == ScheduleEnum.EveryStart)
                    IsEveryStart = true;
                else if (h.Schedule.ScheduleItem.RunAt == ScheduleEnum.Interval)
                {
                    IsInterval = true;
                    // IntervalDay is loaded only for interval mode; in other modes it keeps its
                    // default of 0.
                    IntervalDay = h.Schedule.ScheduleItem.Day;
                }
            }
            else
            {
                // Defaults when nothing is stored: schedule off, mode "every start".
                IsScheduleOn = false;
                IsEveryStart = true;
            }
        }
        #endregion
    }
}
