/*
 * Dialog state for asking that a report be allowed to be missing; it fills the caller's
 * PermissionOnEmptyRequest with author, description and transport. The user picks file or phone
 * transport. In phone mode OkCommand also needs a code equal to the checksum Converter.Utils
 * derives from the request fields and that transport. OK writes into the caller's object and sets
 * DialogResult to OK; any other close leaves DialogResult at Cancel. Templates on disk are loaded
 * once, and the one matching the request is preselected.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Converter;
using Converter.Data;
using MonitoringInput.ExternalData;
using Shared.Base;
using Shared.Command;

namespace MonitoringInput.Outgoing
{
	public class RequestOnEmptyReportViewModel : BasePropertyChanged
	{
		private RequestOnEmptyReportWindow _owner;

		Template _selectedTemplate;
		public Template SelectedTemplate
		{
			get { return _selectedTemplate; }
			set
			{
				_selectedTemplate = value;
				// Also notifies SelectedTemplateText and IsTemplateFound, which depend on the
				// selection.
				RaisePropertyChanged("SelectedTemplate", "SelectedTemplateText", "IsTemplateFound");
			}
		}

		ObservableCollection<Template> _templates;
		public ObservableCollection<Template> Templates
		{
			get { return _templates; }
			set
			{
				_templates = value;
				RaisePropertyChanged("Templates");
			}
		}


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

		PermissionOnEmptyRequest _permissionOnEmptyRequest;
		public PermissionOnEmptyRequest PermissionOnEmptyRequest
		{
			get { return _permissionOnEmptyRequest; }
			set
			{
				_permissionOnEmptyRequest = value;
				RaisePropertyChanged("PermissionOnEmptyRequest");
			}
		}
		
		bool _isUsePhone;
		public bool IsUsePhone
		{
			get { return _isUsePhone; }
			set
			{
				// The equality check ends the mutual update with IsUseFile. Setting phone to true
				// sets file to false, whose setter assigns phone = true again, and that second
				// call returns here at once.
				if (_isUsePhone == value)
					return;

				_isUsePhone = value;
				RaisePropertyChanged("IsUsePhone");
				IsUseFile = !IsUsePhone;
				OkCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// File transport is the default, so a new dialog needs no code until phone is chosen.
		/// </summary>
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
		/// Set to Cancel in the constructor, so closing the window without OK reads as a cancel.
		/// </summary>
		public MessageBoxResult DialogResult { get; set; }

		#region Ok
		public DelegateCommand OkCommand { get; set; }
		private void onOkCommand(object data)
		{
			DialogResult = MessageBoxResult.OK;

			PermissionOnEmptyRequest.Author = Author;
			PermissionOnEmptyRequest.Description = Description;
			// Transport is CSTU unless phone mode is on; checkKodValid uses the same rule.
			PermissionOnEmptyRequest.Transport = TransportEnum.CSTU;
			if (IsUsePhone) PermissionOnEmptyRequest.Transport = TransportEnum.ByPhone;
			
			_owner.Close();
		}

		private bool canOkCommand(object data)
		{
			// Whitespace-only author or description counts as empty, e.g. "  " trims to length 0
			// and keeps OK disabled.
			if (IsUseFile)
			{
				if (Author == null || Description == null)
					return false;

				return Author.Trim().Length > 0 && Description.Trim().Length > 0;
			}
			else
			{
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

		public RequestOnEmptyReportViewModel(RequestOnEmptyReportWindow owner, PermissionOnEmptyRequest permissionOnEmptyRequest)
		{
			_owner = owner;
			this.PermissionOnEmptyRequest = permissionOnEmptyRequest;
			this.DialogResult = MessageBoxResult.Cancel;


			// Commands are created before Author is set, because the Author setter calls
			// OkCommand.RaiseCanExecuteChanged and would dereference null otherwise.
			this.OkCommand = new DelegateCommand(onOkCommand, canOkCommand);
			this.CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);

			WindowTitle = String.Format("Формирование запроса на отсутствие отчета от организации {0}({1})", PermissionOnEmptyRequest.MemberName, PermissionOnEmptyRequest.MemberCode);

			Author = String.Format("{0} ({1})", CurrentUser.Instance.OrganizationName, CurrentUser.Instance.ResponsibleFullName);

			Templates = new ObservableCollection<Template>();
			loadTemplates();

			// FirstOrDefault leaves SelectedTemplate null when no loaded template has both the
			// request's code and revision.
			SelectedTemplate = Templates.FirstOrDefault(a => a.Code == permissionOnEmptyRequest.CodeTemplate && a.Revision == permissionOnEmptyRequest.RevisionTemplate);

		}

		private bool checkKodValid(string kod)
		{
			if (String.IsNullOrEmpty(kod))
				return false;

			var transport = TransportEnum.CSTU;
			if (IsUsePhone) transport = TransportEnum.ByPhone;

			// The expected code is recomputed on each check from the request fields and the
			// current transport, so a code is accepted only for the transport it was generated
			// with.
			return kod == Converter.Utils.GenerateCheckSumForEmptyReport(PermissionOnEmptyRequest.CodeFrom, PermissionOnEmptyRequest.CodeTo, PermissionOnEmptyRequest.CodeTemplate,
				PermissionOnEmptyRequest.RevisionTemplate, PermissionOnEmptyRequest.MemberCode, transport, PermissionOnEmptyRequest.Year,
				PermissionOnEmptyRequest.Interval, true);
		}

		private void loadTemplates()
		{
			// Searches the template folder and all subfolders; a missing folder makes
			// Directory.GetFiles throw out of the constructor. Only names whose extension is
			// exactly ".mrpt", compared case-sensitively, are parsed.
			string[] fileEntries = Directory.GetFiles(ConfigHelper.TemplateFolder, "*", SearchOption.AllDirectories);
			foreach (var fileName in fileEntries.Where(a => Path.GetExtension(a) == ".mrpt"))
				Templates.Add(Template.ParseFromFile(fileName));
		}
	}
}
