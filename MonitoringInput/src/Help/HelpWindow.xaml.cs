/*
 * Help window that builds its view model right after InitializeComponent and passes itself in, so
 * the model can wait for Loaded; the model lives in DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonitoringInput.Help
{
    /// <summary>
    /// Interaction logic for HelpWindow.xaml
    /// </summary>
    public partial class HelpWindow : Window
    {
        public HelpWindow(string fileName, string title)
        {
            InitializeComponent();
            ViewModel = new HelpViewModel(this, fileName, title);
        }

        public HelpViewModel ViewModel
        {
            get { return this.DataContext as HelpViewModel; }
            set { this.DataContext = value; }
        }
        
    }
}
