/*
 * Confirms by a hand-typed code that a sent report was delivered, and records that confirmation as
 * a received ticket. Each change to Kod reruns validateCheckSum, which compares the code against
 * the checksums of stored sent reports of the same year and interval. Only a single match sets
 * DeliveredReport, which enables OkCommand. OkCommand then stores a phone-transport delivery
 * ticket, saves storage and closes the owning window.
 */
using System;
using System.Linq;
using Converter;
using Converter.Data;
using LocalStorage;
using MonitoringInput.ExternalData;
using Shared.Base;
using Shared.Command;

namespace MonitoringInput.Outgoing
{
	public class RegisterReportTicketManualViewModel : BasePropertyChanged
	{
		private RegisterReportTicketManualWindow _owner;

		/// <summary>
		/// The report chosen by the user; its Year, Period.Interval and SendDate drive the search,
		/// so it must be set before Kod is assigned.
		/// </summary>
		Report _report;
		public Report Report
		{
			get { return _report; }
			set
			{
				_report = value;
				RaisePropertyChanged("Report");
			}
		}

		Report _deliveredReport;
		/// <summary>
		/// Holds the matched sent report, or null when the code matched none or several; its setter
		/// re-queries OkCommand so the button follows each validation.
		/// </summary>
		public Report DeliveredReport
		{
			get { return _deliveredReport; }
			set
			{
				_deliveredReport = value;
				RaisePropertyChanged("DeliveredReport");
				OkCommand.RaiseCanExecuteChanged();
			}
		}
		
		string _info;
		public string Info
		{
			get { return _info; }
			set
			{
				_info = value;
				RaisePropertyChanged("Info");
			}
		}
		
		bool _isVisibleWarning;
		public bool IsVisibleWarning
		{
			get { return _isVisibleWarning; }
			set
			{
				_isVisibleWarning = value;
				RaisePropertyChanged("IsVisibleWarning");
			}
		}

		bool _isVisibleOk;
		public bool IsVisibleOk
		{
			get { return _isVisibleOk; }
			set
			{
				_isVisibleOk = value;
				RaisePropertyChanged("IsVisibleOk");
			}
		}
		
		string _kod;
		public string Kod
		{
			get { return _kod; }
			set
			{
				_kod = value;
				RaisePropertyChanged("Kod");
				// Validation runs on every assignment, so Info, the visibility flags and
				// DeliveredReport always reflect the current code.
				validateCheckSum();
			}
		}

		#region Ok
		public DelegateCommand OkCommand { get; set; }
		private void onOkCommand(object data)
		{
			// From and to are swapped relative to the delivered report, so the ticket reads as
			// coming back from the report's recipient to its sender.
			var ticket = new Ticket
			{
				CheckSum = Kod,
				CodeFrom = this.DeliveredReport.CodeTo,
				CodeTo = this.DeliveredReport.CodeFrom,
				CreationDate = DateTime.Now,
				Data = "Отчет доставлен успешно",
				Id = Guid.NewGuid(),
				IdFrom = this.DeliveredReport.IdTo,
				IdTo = this.DeliveredReport.IdFrom,
				NameFrom = UpLevelUser.Instance.OrganizationName,
				NameTo = CurrentUser.Instance.OrganizationName,
				Period = null,
				SourceData = this.DeliveredReport,
				TicketType = TicketTypeEnum.TemplateDelivered,
				Transport = TransportEnum.ByPhone,
				Version = BaseItemServiceData.VERSION
			};

			// Saving right after adding persists the ticket before the window closes.
			Storage.Instance.Tickets.Receive.Add(ticket);
			Storage.Instance.Save();

			_owner.Close();
		}

		private bool canOkCommand(object data)
		{
			return DeliveredReport != null;
		}
		#endregion

		#region Cancel
		public DelegateCommand CancelCommand { get; set; }
		private void onCancelCommand(object data)
		{
			_owner.Close();
		}

		private bool canCancelCommand(object data)
		{
			return true;
		}
		#endregion


		public RegisterReportTicketManualViewModel(RegisterReportTicketManualWindow owner, Report report)
		{
			_owner = owner;
			this.Report = report;
			OkCommand = new DelegateCommand(onOkCommand, canOkCommand);
			CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);
		}

		private void validateCheckSum()
		{
			// All results are cleared first so a previous match cannot survive a changed code; an
			// empty code leaves everything cleared and OK disabled.
			Info = null;
			IsVisibleOk = false;
			IsVisibleWarning = false;
			DeliveredReport = null;

			if (String.IsNullOrEmpty(Kod))
				return;

			// Candidates share the chosen report's Year and an Interval equal by Equals. For
			// example, for a chosen report of year Y, only sent reports of year Y with that
			// interval are compared.
			var sendedReports = Storage.Instance.Reports.Send.Where(sendedReport => sendedReport.Year == this.Report.Year
																				 && sendedReport.Period.Interval.Equals(this.Report.Period.Interval)).OrderBy(sendedReport => sendedReport.SendDate).ToList();

			var finded = sendedReports.Where(sendedReport => Kod == Converter.Utils.GetReportStorageItemCheckSum(sendedReport, true)).ToList();

			// Several matches are ambiguous, so they are shown as a warning and logged as an
			// InvalidOperationException, while DeliveredReport stays null.
			if (finded.Count > 1)
			{
				IsVisibleWarning = true;
				Info = String.Format("Для выбранного отчета с шифром \"{0}\" за период \"{1}\" найдено отчетов: {2}.\r\nДолжен быть найден только 1 отчет", this.Report.Code, this.Report.Period.Interval.ToString(), finded.Count);
				Logger.Instance.Save(new InvalidOperationException(Info));
			}
			else if (finded.Count == 0)
			{
				IsVisibleWarning = true;
				Info = String.Format("Не найден отчет, для которого действительно введенное разрешение");
			}
			else if (finded.Count == 1)
			{
				// With exactly one match OK is shown either way; if its SendDate differs from the
				// chosen report's, Info names both dates.
				DeliveredReport = finded[0];
				if (DeliveredReport.SendDate == this.Report.SendDate)
				{
					IsVisibleWarning = false;
					IsVisibleOk = true;
					Info = String.Format("Подтверждена доставка выбранного отчета.");
				}
				else
				{
					IsVisibleWarning = false;
					IsVisibleOk = true;
					Info = String.Format("Подтверждена доставка отчета, отправленного {0}. " +
					                     "Выбранный отчет имеет дату отправки {1}, отличающуюся от даты отчета, который подтвержден.",
						Converter.Utils.GetDMYfullTimeString(DeliveredReport.SendDate),
						Converter.Utils.GetDMYfullTimeString(this.Report.SendDate));
				}
			}
		}

		/// <summary>
		/// Reads the version of the assembly containing this class through reflection.
		/// </summary>
		protected Version getCurrentAssemblyVersion()
		{
			return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
		}
	}
}
