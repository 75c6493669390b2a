using Converter.Data;
using Shared.Base;
using Shared.Command;

namespace MonitoringInput.Outgoing
{
	public class TicketEditViewModel : BasePropertyChanged
	{
		private TicketEditWindow _owner;

		Ticket _ticket;
		public Ticket Ticket
		{
			get { return _ticket; }
			set
			{
				_ticket = value;
				RaisePropertyChanged("Ticket");
			}
		}
		
		public System.Windows.MessageBoxResult Result { get; set; }

		#region Ok
		public DelegateCommand OkCommand { get; set; }
		private void onOkCommand(object data)
		{
			Result = System.Windows.MessageBoxResult.OK;
			_owner.Close();
		}

		private bool canOkCommand(object data)
		{
			return true;
		}
		#endregion

		#region Cancel
		public DelegateCommand CancelCommand { get; set; }
		private void onCancelCommand(object data)
		{
			Result = System.Windows.MessageBoxResult.Cancel;
			_owner.Close();
		}
		#endregion

		public TicketEditViewModel(TicketEditWindow owner, Ticket ticket)
		{
			_owner = owner;
			Ticket = ticket;
			Result = System.Windows.MessageBoxResult.Cancel;

			this.OkCommand = new DelegateCommand(onOkCommand, canOkCommand);
			this.CancelCommand = new DelegateCommand(onCancelCommand);
		}
	}
}
