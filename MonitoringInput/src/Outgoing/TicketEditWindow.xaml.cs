/*
 * Hosts the ticket editing window, which keeps its view model as its DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonitoringInput.Outgoing
{
    /// <summary>
    /// Логика взаимодействия для TicketEditWindow.xaml
    /// </summary>
    public partial class TicketEditWindow : Window
    {
        public TicketEditViewModel ViewModel
        {
            get
            {
                // Returns null when the DataContext is not a TicketEditViewModel.
                return this.DataContext as TicketEditViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }

        public TicketEditWindow()
        {
            InitializeComponent();
        }
    }
}
