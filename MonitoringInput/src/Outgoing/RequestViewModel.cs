/*
 * Dialog state for a request to enter data into one cell; it fills the caller's PwdRequest with
 * author, description and transport. OkCommand needs a non-blank author and description. In phone
 * mode it also needs a code equal to the one Converter.Utils.GenerateResponseKod derives from the
 * cell, template id, codes, period and chosen transport. OK writes into the caller's request and
 * sets DialogResult to OK; any other close leaves it at Cancel.
 */
using System;
using System.Windows;
using Converter;
using Converter.Data;
using MonitoringInput.ExternalData;
using Shared.Base;
using Shared.Command;

namespace MonitoringInput.Outgoing
{
	public class RequestViewModel : BasePropertyChanged
	{
		private RequestWindow _owner;

		string _windowTitle;
		public string WindowTitle
		{
			get { return _windowTitle; }
			set
			{
				_windowTitle = value;
				RaisePropertyChanged("WindowTitle");
			}
		}

		PwdRequest _request;
		public PwdRequest Request
		{
			get { return _request; }
			set { _request = value;
			RaisePropertyChanged("Request");
			}
		}

		bool _isUsePhone;
		public bool IsUsePhone
		{
			get { return _isUsePhone; }
			set
			{
				// This guard stops the IsUseFile/IsUsePhone pair from setting each other
				// endlessly; together they keep exactly one mode on.
				if (_isUsePhone == value)
					return;

				_isUsePhone = value;
				RaisePropertyChanged("IsUsePhone");
				IsUseFile = !IsUsePhone;
				OkCommand.RaiseCanExecuteChanged();
			}
		}

		bool _isUseFile = true;
		public bool IsUseFile
		{
			get { return _isUseFile; }
			set
			{
				if (_isUseFile == value)
					return;

				_isUseFile = value;
				RaisePropertyChanged("IsUseFile");
				IsUsePhone = !IsUseFile;
				OkCommand.RaiseCanExecuteChanged();
			}
		}

		public CurrentUser CurrentUser
		{
			get { return CurrentUser.Instance; }
		}

		string _author;
		public string Author
		{
			get { return _author; }
			set
			{
				_author = value;
				RaisePropertyChanged("Author");
				OkCommand.RaiseCanExecuteChanged();
			}
		}

		string _description;
		public string Description
		{
			get { return _description; }
			set
			{
				_description = value;
				RaisePropertyChanged("Description");
				OkCommand.RaiseCanExecuteChanged();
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
				OkCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// The caller reads this after the window closes; only OK means Request was filled in.
		/// </summary>
		public MessageBoxResult DialogResult { get; set; }

		#region Ok
		public DelegateCommand OkCommand { get; set; }
		private void onOkCommand(object data)
		{
			DialogResult = MessageBoxResult.OK;

			Request.Author = Author;
			Request.Description = Description;
			// Phone mode overrides the default CSTU transport; checkKodValid uses the same choice.
			Request.Transport = TransportEnum.CSTU;
			if(IsUsePhone) Request.Transport = TransportEnum.ByPhone;
			
			_owner.Close();
		}

		private bool canOkCommand(object data)
		{
			if (IsUseFile)
			{
				if (Author == null || Description == null)
					return false;

				return Author.Trim().Length > 0 && Description.Trim().Length > 0;
			}
			else
			{
				// In phone mode, a missing or empty code disables OK before any comparison runs.
				if (Author == null || Description == null || String.IsNullOrEmpty(Kod))
					return false;


				return Author.Trim().Length > 0 && Description.Trim().Length > 0 && checkKodValid(Kod);
			}
			
		}
		#endregion

		#region Cancel
		public DelegateCommand CancelCommand { get; set; }
		private void onCancelCommand(object data)
		{
			DialogResult = MessageBoxResult.Cancel;
			_owner.Close();
		}

		private bool canCancelCommand(object data)
		{
			return true;
		}
		#endregion

		public RequestViewModel(RequestWindow owner, PwdRequest request)
		{
			_owner = owner;
			this.Request = request;
			this.DialogResult = MessageBoxResult.Cancel;

			// Commands must exist before Author is assigned, since the Author setter refreshes
			// OkCommand.
			this.OkCommand = new DelegateCommand(onOkCommand, canOkCommand);
			this.CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);
			
			// The title names the cell by row, column and current value; e.g. row 3, column 5
			// gives "3:5" followed by the value.
			WindowTitle = String.Format("Формирование запроса на ввод данных в ячейку {0}:{1} {2}", Request.Cell.Row, Request.Cell.Col, Request.Cell.Value);

			Author = String.Format("{0} ({1})", CurrentUser.Instance.OrganizationName, CurrentUser.Instance.ResponsibleFullName);
		}

		private bool checkKodValid(string kod)
		{
			if (String.IsNullOrEmpty(kod))
				return false;

			var transport = TransportEnum.CSTU;
			if (IsUsePhone) transport = TransportEnum.ByPhone;

			// The code is recomputed on every check, so a code generated for one transport fails
			// once the other is chosen.
			return kod == Converter.Utils.GenerateResponseKod(Request.Cell, Request.IdTemplate, Request.CodeFrom, Request.CodeTo, transport, Request.Year, Request.Interval, true);
		}
	}
}
