/*
 * Window shell for a ticket view; ViewModel lives in DataContext, and the getter returns null if
 * DataContext holds another type.
 */
using System.Windows;
using System.Windows.Controls;


namespace MonitoringInput.Incoming
{
    /// <summary>
    /// Interaction logic for TicketViewWindow.xaml
    /// </summary>
    public partial class TicketViewWindow : Window
    {
        public TicketViewWindow()
        {
            InitializeComponent();
        }

        public TicketViewViewModel ViewModel
        {
            get { return this.DataContext as TicketViewViewModel; }
            set { this.DataContext = value; }
        } 
    }
}
