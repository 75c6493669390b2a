/*
 * Window for the tree check; ViewModel is a typed view of DataContext that the caller sets before
 * ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonitoringInput.Service
{
    /// <summary>
    /// Interaction logic for CheckTreeWindow.xaml
    /// </summary>
    public partial class CheckTreeWindow : Window
    {
        public CheckTreeViewModel ViewModel
        {
            get { return DataContext as CheckTreeViewModel; }
            set { DataContext = value; }
        }

        public CheckTreeWindow()
        {
            InitializeComponent();
        }
    }
}
