using System.Windows;

namespace MonitoringInput
{
    /// <summary>
    /// History of a member's storage items (HistoryViewModel), newest first.
    /// </summary>
    public partial class HistoryWindow : Window
    {
        /// <summary>
        /// Stored in DataContext; null until a HistoryViewModel is assigned.
        /// </summary>
        public HistoryViewModel ViewModel
        {
            get { return DataContext as HistoryViewModel; }
            set { DataContext = value; }
        }

        public HistoryWindow()
        {
            InitializeComponent();
        }
    }
}
