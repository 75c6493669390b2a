using System.Windows;

namespace MonitoringInput.Outgoing
{
	/// <summary>
	/// Логика взаимодействия для TicketCreateWindow.xaml
	/// </summary>
	public partial class TicketCreateWindow : Window
	{
		public TicketCreateViewModel ViewModel
		{
			get { return this.DataContext as TicketCreateViewModel; }
			set { this.DataContext = value; }
		}

		public TicketCreateWindow()
		{
			InitializeComponent();
		}
	}
}
