/*
 * Start window for the Top level, with the same closing rules as the other start windows. Closing
 * is vetoed while ExitCommand cannot execute. Otherwise the window closes without asking when
 * EntryPointHelper.IsIgnoreQuestionOnExit is set, and asks the user in all other cases. Panel
 * exposes the inner panel through IStartWindow.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace MonitoringInput.Start
{
    /// <summary>
    /// Логика взаимодействия для StartTopLevelWindow.xaml
    /// </summary>
    public partial class StartTopLevelWindow : Window, IStartWindow
    {
        #region public StartTopLevelViewModel ViewModel ...
        public StartTopLevelViewModel ViewModel
        {
            get
            { return DataContext as StartTopLevelViewModel; }
            set
            {
                DataContext = value;
            }
        }
        #endregion

        #region public StartTopLevelWindow()
        public StartTopLevelWindow()
        {
            InitializeComponent();
        }
        #endregion

        #region protected override void OnClosing(CancelEventArgs e)
        protected override void OnClosing(CancelEventArgs e)
        {
            // Without a view model the close is always allowed.
            if (ViewModel == null)
                e.Cancel = false;
            else
            {
                // True when ExitCommand cannot run. That case cancels the close silently, with no
                // question shown.
                bool exitCommandCanExecuted = !ViewModel.ExitCommand.CanExecute(null);
                if (exitCommandCanExecuted)
                    e.Cancel = exitCommandCanExecuted;
                else if (EntryPointHelper.IsIgnoreQuestionOnExit)
                    e.Cancel = false;
                else
                {
                    // Yes is the default button; only No keeps the program open.
                    MessageBoxResult r = MessageBox.Show("Вы уверены, что хотите закрыть программу?", "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                    if (r == MessageBoxResult.No)
                        e.Cancel = true;
                    else
                        e.Cancel = false;
                }
            }
        }
        #endregion

        #region IStartWindow Members

        /// <summary>
        /// The panel element named in the XAML, returned for IStartWindow callers.
        /// </summary>
        public Panel Panel { get { return panel; } }

        #endregion
    }
}
