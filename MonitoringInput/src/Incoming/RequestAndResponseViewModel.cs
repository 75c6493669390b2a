/*
 * View model for a window that shows one received PwdRequest and lets the user answer it. The
 * constructor loads every template file from ConfigHelper.TemplateFolder, copies the current
 * user's child members, and preselects the template and member named by the request. Accept and
 * reject each ask for confirmation, add a clone of the request to local storage's received
 * requests, build a PwdResponse, register it among sent responses unless a matching one exists,
 * write it to the member's upload folder and close the owner window. The two differ only in the
 * code: accept generates one, reject leaves it empty.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Converter;
using Converter.Data;
using Converter.ExcelConvert;
using LocalStorage;
using MonitoringInput.Distribute;
using MonitoringInput.Dialogs;
using MonitoringInput.ExternalData;
using Shared.Base;
using Shared.Command;
using System.Windows;

namespace MonitoringInput.Incoming
{
	public class RequestAndResponseViewModel : BasePropertyChanged
	{
		/// <summary>
		/// Window this view model closes after a response is written or on the close command.
		/// </summary>
		RequestAndResponseWindow _owner;

		private bool _isReadonly;

		private ObservableCollection<Member> _members;
		private Member _selectedMember;

		private ObservableCollection<Template> _templates;
		private Template _selectedTemplate;

		private PwdRequest _request;
		private string _description;

		private string _kod;

		#region свойства
		public string Title
		{
			get
			{
				// Title depends on IsReadonly, so the IsReadonly setter also raises a change for
				// Title.
				return this.IsReadonly ? "Просмотр запроса на ввод противоречивых данных" : "Просмотр запроса и формирование ответа на ввод противоречивых данных";
			}

		}
		public bool IsReadonly
		{
			get { return _isReadonly; }
			set
			{
				_isReadonly = value;
				this.RaisePropertyChanged("IsReadonly", "Title");
			}
		}

		public ObservableCollection<Member> Members
		{
			get { return _members; }
			set
			{
				_members = value;
				RaisePropertyChanged("Members");
			}
		}
		public Member SelectedMember
		{
			get { return _selectedMember; }
			set
			{
				_selectedMember = value;
				// SelectedMemberName and IsMemberFound are derived from SelectedMember, so their
				// changes are raised here.
				this.RaisePropertyChanged("SelectedMember", "SelectedMemberName", "IsMemberFound");
			}
		}
		public string SelectedMemberName
		{
			get
			{
				if (SelectedMember == null) return "Не найден"; else return string.Format("{0}", SelectedMember.Name);
			}

		}
		public bool IsMemberFound
		{
			get
			{
				return (SelectedMember != null);
			}
		}

		public ObservableCollection<Template> Templates
		{
			get { return _templates; }
			set
			{
				_templates = value;
				RaisePropertyChanged("Templates");
			}
		}

		public Template SelectedTemplate
		{
			get
			{
				return _selectedTemplate;
			}
			set
			{
				_selectedTemplate = value;
				// SelectedTemplateText and IsTemplateFound are derived from SelectedTemplate and
				// are refreshed with it.
				this.RaisePropertyChanged("SelectedTemplate", "SelectedTemplateText", "IsTemplateFound");
			}
		}
		public string SelectedTemplateText
		{
			get
			{
				if (SelectedTemplate == null) return "Не найден"; else return string.Format("{0}, ({1})", SelectedTemplate.FullName, SelectedTemplate.Revision);
			}

		}
		public bool IsTemplateFound
		{
			get
			{
				return (SelectedTemplate != null);
			}
		}


		public PwdRequest Request
		{
			get { return _request; }
			set
			{
				_request = value;
				RaisePropertyChanged("Request");
			}
		}

		public String Description
		{
			get { return this._description; }
			set
			{
				this._description = value;
				this.RaisePropertyChanged("Description");
			}
		}
		  
		/// <summary>
		/// Response code; createAccept fills it with the generated code and createReject clears it
		/// before getResponse copies it into the response.
		/// </summary>
		public String Kod
		{
			get { return this._kod; }
			set
			{
				this._kod = value;
				this.RaisePropertyChanged("Kod");
			}
		}
		#endregion

		#region команды
		public DelegateCommand CreateAcceptCommand { get; set; }
		private void onCreateAcceptCommand(object data)
		{
			var result = MessageBox.Show("Вы уверены, что хотите сформировать разрешение?", "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
			if (result == MessageBoxResult.No) return;


			// The request clone is stored and saved before the response is built, so it stays
			// recorded even if the user then declines to overwrite an existing file.
			LocalStorage.Storage.Instance.PwdRequests.Receive.Add(this.Request.Clone() as PwdRequest);
			Storage.Instance.Save();

			var response = this.createAccept();

			// Save location is the selected member's upload folder; the file name comes from the
			// response.
			string folder = SelectedMember.UploadFolder.FullName;
			string fileName = Path.Combine(folder, response.FileName);
			if (File.Exists(fileName))
			{
				result = MessageBox.Show(string.Format("Файл разрешения {0} уже существует. Перезаписать?", fileName), "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
				if (result == MessageBoxResult.No) return;
				// Runs only after the user agrees to overwrite the existing file.
				response.SaveToFile(folder);

			}
			else
			{
				response.SaveToFile(folder);
			}

			// MessageBoxWindow also gets the full file path as its final argument.
			MessageBoxWindow.Show(_owner, string.Format("Сформирован файл\r\n\"{0}\"\r\nДля завершения операции отправьте сформированный файл по почте пользователю системы\r\n\"{1}\"", folder, response.NameTo), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, fileName);

			this._owner.Close();
		}
		private bool canCreateAcceptCommand(object data)
		{
			// Both commands need a member and a template to be matched, because building the
			// response reads both.
			return SelectedMember != null && SelectedTemplate != null;
		}

		public DelegateCommand CreateRejectCommand { get; set; }
		private void onCreateRejectCommand(object data)
		{
			var result = MessageBox.Show("Вы уверены, что хотите сформировать отказ?", "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
			if (result == MessageBoxResult.No) return;


			// The reject path records the received request exactly as the accept path does.
			LocalStorage.Storage.Instance.PwdRequests.Receive.Add(this.Request.Clone() as PwdRequest);
			Storage.Instance.Save();

			var response = this.createReject();

			string folder = SelectedMember.UploadFolder.FullName;
			string fileName = Path.Combine(folder, response.FileName);
			if (File.Exists(fileName))
			{
				result = MessageBox.Show(string.Format("Файл отказа {0} уже существует. Перезаписать?", fileName), "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
				if (result == MessageBoxResult.No) return;
				response.SaveToFile(folder);

			}
			else
			{
				response.SaveToFile(folder);
			}

			MessageBox.Show(string.Format("Сформирован файл\r\n\"{0}\"\r\nДля завершения операции отправьте сформированный файл по почте пользователю системы\r\n\"{1}\"", fileName, response.NameTo), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);

			this._owner.Close();
		}
		private bool canCreateRejectCommand(object data)
		{
			return SelectedMember != null && SelectedTemplate != null;
		}

		public DelegateCommand CloseCommand { get; set; }
		private void onCloseCommand(object data)
		{
			this._owner.Close();
		}
		private bool canCloseCommand(object data)
		{
			return true;
		}
		#endregion
		public RequestAndResponseViewModel(RequestAndResponseWindow owner, PwdRequest request, bool isReadonly = false)
		{
			_owner = owner;
			IsReadonly = isReadonly;
			#region команды
			this.CreateAcceptCommand = new DelegateCommand(onCreateAcceptCommand, canCreateAcceptCommand);
			this.CreateRejectCommand = new DelegateCommand(onCreateRejectCommand, canCreateRejectCommand);
			this.CloseCommand = new DelegateCommand(onCloseCommand, canCloseCommand);

			#endregion
			// Request is set first because the template and member lookups below match against its
			// IdTemplate and CodeFrom.
			this.Request = request;

			Templates = new ObservableCollection<Template>();
			this.loadTemplates();
			// Null when no loaded template has the request's template id, which disables both
			// response commands.
			this.SelectedTemplate = Templates.FirstOrDefault(a => a.Id == Request.IdTemplate);

			#region members
			Members = new ObservableCollection<Member>();
			// Members are cloned with Clone(false), so the list holds copies of the current user's
			// child members.
			foreach (Member r in CurrentUser.Instance.ChildrenListWithUnderTransit)
				Members.Add(r.Clone(false));
			#endregion
			// The sender is matched by code; if none matches, SelectedMember stays null and the
			// name shows as not found.
			this.SelectedMember = Members.FirstOrDefault(a => a.Code == Request.CodeFrom);
		}

		private void loadTemplates()
		{
			// Every file under the template folder and its subfolders is listed, then filtered by
			// extension.
			var files = Directory.GetFiles(ConfigHelper.TemplateFolder, "*", SearchOption.AllDirectories);

			// Path.GetExtension includes the dot and == is case-sensitive, so only files ending
			// exactly in ".mrpt" are parsed.
			foreach (var file in files.Where(a => Path.GetExtension(a) == ".mrpt"))
				Templates.Add(Converter.Data.Template.ParseFromFile(file));
		}

		private PwdResponse createAccept()
		{
			var cell = Request.Cell.Clone();
			// Kod must be set before getResponse, which copies this.Kod into the response; the
			// code is built from the cell, template id, member code, user code, transport, year
			// and interval, with true as the last argument.
			Kod = Converter.Utils.GenerateResponseKod(cell, SelectedTemplate.Id, SelectedMember.Code, CurrentUser.Instance.Code, TransportEnum.SystemMonitoring, Request.Year, Request.Interval, true).ToString();

			var ret = getResponse(cell);

			// An earlier sent response counts as a duplicate only if cell, sender, template,
			// recipient, interval, year and code all match; LastOrDefault picks the newest.
			var tmp = Storage.Instance.PwdResponses.Send.LastOrDefault(a => a.Cell.Equals(cell)
																			 && a.CodeFrom == CurrentUser.Instance.Code
																			 && a.IdTemplate == SelectedTemplate.Id
																			 && a.CodeTo == SelectedMember.Code
																			 && a.Interval.Equals(Request.Interval)
																			 && a.Year == Request.Year
																			 && a.Kod == Kod);
			// A new response is added and saved; for a duplicate, the user is shown the earlier
			// creation date and the new response is still returned and written to a file, but not
			// added again.
			if (tmp == null)
			{
				Storage.Instance.PwdResponses.Send.Add(ret);
				Storage.Instance.Save();
				MessageBox.Show(string.Format("Сформированный код {0} зарегистрирован в системе", Kod), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);
			}
			else
			{
				MessageBox.Show(string.Format("Сформированный код {0} уже зарегистрирован в системе {1}\r\n", Kod, tmp.CreationDate), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			return ret;
		}

		private PwdResponse createReject()
		{
			// An empty code marks a reject, so the duplicate lookup below finds only earlier
			// rejects for the same cell and period.
			Kod = "";

			var cell = Request.Cell.Clone();

			var ret = getResponse(cell);

			var tmp = Storage.Instance.PwdResponses.Send.LastOrDefault(a => a.Cell.Equals(cell)
																			 && a.CodeFrom == CurrentUser.Instance.Code
																			 && a.IdTemplate == SelectedTemplate.Id
																			 && a.CodeTo == SelectedMember.Code
																			 && a.Interval.Equals(Request.Interval.Clone())
																			 && a.Year == Request.Year
																			 && a.Kod == Kod);
			if (tmp == null)
			{
				Storage.Instance.PwdResponses.Send.Add(ret);
				Storage.Instance.Save();
				MessageBox.Show(string.Format("Сформированный отказ зарегистрирован в системе", Kod), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);
			}
			else
			{
				MessageBox.Show(string.Format("Сформированный отказ уже зарегистрирован в системе {1}", Kod, tmp.CreationDate), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			return ret;
		}

		/// <summary>
		/// Builds the response from the current user, the request and the selected template and
		/// member; it needs both selections non-null and SelectedMember.Id to be a string Guid can
		/// parse.
		/// </summary>
		private PwdResponse getResponse(Cell cell)
		{
			PwdResponse ret = new PwdResponse()
				  {
					  Author = string.Format("{0}({1})", CurrentUser.Instance.OrganizationName, CurrentUser.Instance.ResponsibleFullName),
					  Cell = cell.Clone(),
					  CreationDate = DateTime.Now,
					  Description = this.Description,
					  Id = Guid.NewGuid(),
					  IdFrom = CurrentUser.Instance.IdOrganization,
					  IdReport = this.Request.IdReport,
					  IdRequest = this.Request.Id,

					  IdTemplate = SelectedTemplate.Id,
					  CodeTemplate = SelectedTemplate.Code,

					  IdTo = new Guid(SelectedMember.Id),
					  Interval = Request.Interval.Clone(),
					  Kod = this.Kod,
					  NameFrom = CurrentUser.Instance.OrganizationName,
					  CodeFrom = CurrentUser.Instance.Code,
					  NameTo = SelectedMember.Name,
					  CodeTo = SelectedMember.Code,
					  ReportName = SelectedTemplate.FullName,
					  Transport = TransportEnum.SystemMonitoring,
					  Year = Request.Year,
				  };

			return ret;
		}
	}
}
