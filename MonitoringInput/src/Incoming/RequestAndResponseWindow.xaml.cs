/*
 * Code-behind for the request and response window; its view model is set through ViewModel, which
 * reads and writes DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using MonitoringInput.Distribute;

namespace MonitoringInput.Incoming
{
	public partial class RequestAndResponseWindow
	{
		public RequestAndResponseViewModel ViewModel
		{
			get { return DataContext as RequestAndResponseViewModel; }
			set { DataContext = value; }
		}

		public RequestAndResponseWindow()
		{
			InitializeComponent();
		}
	}
}
