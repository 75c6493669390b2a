/*
 * Code-behind for the schedule dialog. ViewModel is a typed view of DataContext, so the caller
 * must create the view model with this window as owner and assign it before the bindings have
 * data.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonitoringInput.ScheduleBackup
{
    /// <summary>
    /// Interaction logic for ScheduleEditWindow.xaml
    /// </summary>
    public partial class ScheduleEditWindow : Window
    {
        #region public ScheduleEditViewModel ViewModel ...
        /// <summary>
        /// Представление данных
        /// </summary>
        public ScheduleEditViewModel ViewModel
        {
            // Returns null when DataContext holds anything other than a ScheduleEditViewModel.
            get
            { return DataContext as ScheduleEditViewModel; }
            set
            {
                DataContext = value;
            }
        }
        #endregion

        #region public ScheduleEditWindow() ...
        public ScheduleEditWindow()
        {
            InitializeComponent();
        }
        #endregion
    }
}
