using System.Windows;
using System.Windows.Controls;

namespace MonitoringInput.Outgoing
{
	/// <summary>
	/// Логика взаимодействия для RegisterReportTicketManualWindow.xaml
	/// </summary>
	public partial class RegisterReportTicketManualWindow : Window
	{
		public RegisterReportTicketManualViewModel ViewModel
		{
			get { return this.DataContext as RegisterReportTicketManualViewModel; }
			set { this.DataContext = value; }
		}

		public RegisterReportTicketManualWindow()
		{
			InitializeComponent();
			this.ContentRendered += RegisterReportTicketManualWindow_ContentRendered;
		}

		void RegisterReportTicketManualWindow_ContentRendered(object sender, System.EventArgs e)
		{
			this.tbKod.Focus();
		}
	}
}
