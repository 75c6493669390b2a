/*
 * Start window for the Down level; through IStartWindow it exposes its inner panel. Closing is
 * vetoed while the view model's ExitCommand cannot execute. Otherwise the window closes without
 * asking when EntryPointHelper.IsIgnoreQuestionOnExit is set, and asks the user in all other
 * cases.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace MonitoringInput.Start
{
    /// <summary>
    /// Interaction logic for StartDownLevelWindow.xaml
    /// </summary>
    public partial class StartDownLevelWindow : Window, IStartWindow
    {
        #region public StartDownLevelViewModel ViewModel ...
        public StartDownLevelViewModel ViewModel
        {
            get
            { return DataContext as StartDownLevelViewModel; }
            set
            {
                DataContext = value;
            }
        }
        #endregion

        #region public StartDownLevelWindow()
        public StartDownLevelWindow()
        {
            InitializeComponent();
        }
        #endregion

        #region protected override void OnClosing(CancelEventArgs e)
        protected override void OnClosing(CancelEventArgs e)
        {
            // Without a view model there is nothing to check, so the close goes ahead.
            if (ViewModel == null)
                e.Cancel = false;
            else
            {
                // True when ExitCommand cannot run. That case cancels the close without showing
                // any question.
                bool exitCommandCanExecuted = !ViewModel.ExitCommand.CanExecute(null);
                if (exitCommandCanExecuted)
                    e.Cancel = exitCommandCanExecuted;
                else if (EntryPointHelper.IsIgnoreQuestionOnExit)
                    e.Cancel = false;
                else
                {
                    // Yes is the default button; only No keeps the window open.
                    MessageBoxResult r = MessageBox.Show("Вы уверены, что хотите закрыть программу?", "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                    if (r == MessageBoxResult.No)
                        e.Cancel = true;
                    else
                        e.Cancel = false;
                }
            }

        }
        #endregion

        /// <summary>
        /// Gives callers through IStartWindow the panel element named in the XAML.
        /// </summary>
        public Panel Panel { get { return panel; } }
    }
}
