/*
 * Dialog state for writing a new ticket to another member about a template or report. The
 * constructor builds the Ticket from the current user to memberTo with the given type, source and
 * starting text. It then copies that text into TicketText for editing. OK copies the edited text
 * back into Ticket.Data and sets Result to OK. Nothing here stores the ticket; the caller reads
 * Result and Ticket after the window closes.
 */
using System;
using Converter;
using Converter.Data;
using MonitoringInput.Distribute;
using MonitoringInput.ExternalData;
using Shared.Base;
using Shared.Command;

namespace MonitoringInput.Outgoing
{
	public class TicketCreateViewModel : BasePropertyChanged
	{
		private TicketCreateWindow _owner;

		public System.Windows.MessageBoxResult Result { get; set; }

		Ticket _ticket;
		public Ticket Ticket
		{
			get { return _ticket; }
			set
			{
				_ticket = value;
				// IsTemplateSource, IsReportSource and SourceName are computed from Ticket, so
				// they are notified together with it; they dereference Ticket and need it to be
				// non-null.
				RaisePropertyChanged("Ticket", "IsTemplateSource", "IsReportSource", "SourceName");
			}
		}

		BaseItemData _sourceData;
		public BaseItemData SourceData
		{
			get { return _sourceData; }
			set
			{
				_sourceData = value;
				RaisePropertyChanged("SourceData");
			}
		}

		string _ticketText;
		public string TicketText
		{
			get { return _ticketText; }
			set
			{
				_ticketText = value;
				RaisePropertyChanged("TicketText");
				OkCommand.RaiseCanExecuteChanged();
			}
		}

		public bool IsTemplateSource
		{
			get
			{
				return Ticket.SourceDataType == SourceDataTypeEnum.Template;
			}
		}

		public bool IsReportSource
		{
			get
			{
				return Ticket.SourceDataType == SourceDataTypeEnum.Report;
			}
		}

		public String SourceName
		{
			get
			{
				// A source type other than report or template gets a fixed fallback label.
				if (Ticket.SourceDataType == SourceDataTypeEnum.Report) return "Отчет";
				if (Ticket.SourceDataType == SourceDataTypeEnum.Template) return "Шаблон";
				return "Не определено";
			}
		}

		#region Ok
		public DelegateCommand OkCommand { get; set; }
		private void onOkCommand(object data)
		{
			Result = System.Windows.MessageBoxResult.OK;

			Ticket.Data = TicketText;
			
			_owner.Close();
		}

		private bool canOkCommand(object data)
		{
			// Null or empty text disables OK, but whitespace-only text is still accepted.
			return !String.IsNullOrEmpty(TicketText);
		}
		#endregion

		#region Cancel
		public DelegateCommand CancelCommand { get; set; }
		private void onCancelCommand(object data)
		{
			Result = System.Windows.MessageBoxResult.Cancel;
			_owner.Close();
		}

		private bool canCancelCommand(object data)
		{
			return true;
		}
		#endregion

		public TicketCreateViewModel(TicketCreateWindow owner, String text, TicketTypeEnum ticketType, BaseItemData sourceData, Member memberTo)
		{
			Result = System.Windows.MessageBoxResult.Cancel;

			_owner = owner;
			
			// Commands come first because the TicketText setter refreshes OkCommand.
			this.OkCommand = new DelegateCommand(onOkCommand, canOkCommand);
			this.CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);

			Ticket = createTicket(text, ticketType, sourceData, memberTo);
			TicketText = Ticket.Data;
		}

		private Ticket createTicket(string text, TicketTypeEnum ticketType, BaseItemData sourceData, Member memberTo)
		{
			// IdTo is built by passing memberTo.Id to the Guid constructor, while IdFrom is taken
			// directly from the current user.
			var result = new Ticket
			{
				Id = Guid.NewGuid(),
				NameFrom = CurrentUser.Instance.OrganizationName,
				IdFrom = CurrentUser.Instance.IdOrganization,
				CodeFrom = CurrentUser.Instance.Code,
				CodeTo = memberTo.Code,
				NameTo = memberTo.Name,
				IdTo = new Guid(memberTo.Id),
				TicketType = ticketType,
				CreationDate = DateTime.Now,
				SourceData = sourceData,
				Data = text,
			};
			
			return result;
		}
	}
}
