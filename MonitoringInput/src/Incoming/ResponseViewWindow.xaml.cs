/*
 * Window shell for a response view; ViewModel lives in DataContext, and the getter returns null
 * when DataContext holds any other type.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonitoringInput.Incoming
{
    /// <summary>
    /// Interaction logic for ResponseViewWindow.xaml
    /// </summary>
    public partial class ResponseViewWindow : Window
    {
        public ResponseViewWindow()
        {
            InitializeComponent();
        }

        public ResponseViewViewModel ViewModel
        {
            get { return this.DataContext as ResponseViewViewModel; }
            set { this.DataContext = value; }
        } 
    }
}
