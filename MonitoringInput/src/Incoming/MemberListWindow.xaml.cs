/*
 * ViewModel is the window's DataContext: setting it binds the XAML, and reading it returns null
 * for any other DataContext.
 */
using System.Windows;

namespace MonitoringInput.Incoming
{
    /// <summary>
    /// Interaction logic for MemberListWindow.xaml
    /// </summary>
    public partial class MemberListWindow : Window
    {
        public MemberListViewModel ViewModel
        {
            get { return DataContext as MemberListViewModel; }
            set { DataContext = value; }
        }

        public MemberListWindow()
        {
            InitializeComponent();
        }
    }
}
