using System.ComponentModel;
using System.Windows;
using Shared.Command;

namespace MonitoringInput.Outgoing
{
	/// <summary>
	/// Логика взаимодействия для RequestWindow.xaml
	/// </summary>
	public partial class RequestWindow : Window
	{
		public RequestViewModel ViewModel
		{
			get { return this.DataContext as RequestViewModel; }
			set { this.DataContext = value; }
		}

		public RequestWindow()
		{
			InitializeComponent();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			if (ViewModel == null)
			{
				e.Cancel = false;
				return;
			}

			var mayCancelCommand = !ViewModel.CancelCommand.CanExecute(null);

			if (mayCancelCommand)
			{
				e.Cancel = mayCancelCommand;
			}
			else if(ViewModel.IsUsePhone)
			{
				e.Cancel = false;	
			}
			else if (MessageBox.Show("Закрыть окно формирования запроса?", "Формирование запроса на ввод противоречивых данных", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.No)
			{
				e.Cancel = true;
			}
			else
			{
				e.Cancel = false;
			}
		}
	}
}
