using System.Windows;

namespace MonitoringInput.Outgoing
{
	/// <summary>
	/// Логика взаимодействия для RequestOnEmptyReportWindow.xaml
	/// </summary>
	public partial class RequestOnEmptyReportWindow : Window
	{
		public RequestOnEmptyReportViewModel ViewModel
		{
			get { return this.DataContext as RequestOnEmptyReportViewModel; }
			set { this.DataContext = value; }
		}

		public RequestOnEmptyReportWindow()
		{
			InitializeComponent();
		}

	}
}
