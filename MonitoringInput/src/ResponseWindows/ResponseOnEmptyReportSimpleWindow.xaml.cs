/*
 * Shows an incoming request to leave an organization's report out of a consolidated report, and
 * lets the user answer it with a permission or a refusal. The constructor does the lookups: it
 * matches a template from the .mrpt files under ConfigHelper.TemplateFolder, takes the requesting
 * member from the request's CodeFrom and the sub-member from the request's MemberCode. Either
 * command confirms, adds the request to the local Receive list and builds a
 * PermissionOnEmptyResponse through createAccept or createReject, both of which fill it in
 * getResponse and record it in the Send list. The response file is then written to the requester's
 * upload folder, and the owner window is closed.
 */
using Converter;
using Converter.Data;
using LocalStorage;
using MonitoringInput.Dialogs;
using MonitoringInput.ExternalData;
using MonitoringInput.Properties;
using Shared.Base;
using Shared.Command;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using MonitoringInput.Distribute;

namespace MonitoringInput.ResponseWindows
{
    /// <summary>
    /// Логика взаимодействия для ResponseOnEmptyReportSimpleWindow.xaml
    /// </summary>
    public partial class ResponseOnEmptyReportSimpleWindow
    {
        /// <summary>
        /// Returns null when DataContext holds some other type.
        /// </summary>
        public ResponseOnEmptyReportSimpleViewModel ViewModel { get { return DataContext as ResponseOnEmptyReportSimpleViewModel; } set { DataContext = value; } }

        public ResponseOnEmptyReportSimpleWindow()
        {
            InitializeComponent();
        }
    }

    public class ResponseOnEmptyReportSimpleViewModel : BasePropertyChanged
    {
        private ResponseOnEmptyReportSimpleWindow _owner;

        private bool _isReadonly;
        /// <summary>
        /// Computed from IsReadonly, which is why the IsReadonly setter also raises "Title".
        /// </summary>
        public string Title { get { return IsReadonly ? "Просмотр запроса" : "Просмотр запроса и формирование ответа на ввод противоречивых данных"; } }
        public bool IsReadonly
        {
            get { return _isReadonly; }
            set
            {
                _isReadonly = value;
                RaisePropertyChanged("IsReadonly", "Title");
            }
        }

        private ObservableCollection<Member> _members;
        public ObservableCollection<Member> Members
        {
            get { return _members; }
            set
            {
                _members = value;
                RaisePropertyChanged("Members");
            }
        }
        private Member _selectedMember;
        public Member SelectedMember
        {
            get { return _selectedMember; }
            set
            {
                _selectedMember = value;
                // SelectedMemberName and IsMemberFound are derived from this value, so they are
                // raised here too. Both commands' can-execute checks need a member.
                RaisePropertyChanged("SelectedMember", "SelectedMemberName", "IsMemberFound");
                CreateAcceptCommand.RaiseCanExecuteChanged();
                CreateRejectCommand.RaiseCanExecuteChanged();
            }
        }

        private Member _selectedSubMember;
        public Member SelectedSubMember
        {
            get { return _selectedSubMember; }
            set
            {
                _selectedSubMember = value;
                // IsSubMemberFound is derived from this value, and both commands require a
                // sub-member, so they are re-queried.
                RaisePropertyChanged("SelectedSubMember", "IsSubMemberFound");
                CreateAcceptCommand.RaiseCanExecuteChanged();
                CreateRejectCommand.RaiseCanExecuteChanged();
            }
        }

        public string SelectedMemberName
        {
            get
            {
                if (SelectedMember == null)
                    return "Не найден";
                return string.Format("{0}", SelectedMember.Name);
            }
        }

        public bool IsSubMemberFound { get { return SelectedSubMember != null; } }

        public bool IsMemberFound { get { return SelectedMember != null; } }


        private ObservableCollection<Template> _templates;
        public ObservableCollection<Template> Templates
        {
            get { return _templates; }
            set
            {
                _templates = value;
                RaisePropertyChanged("Templates");
            }
        }
        private Template _selectedTemplate;
        public Template SelectedTemplate
        {
            get { return _selectedTemplate; }
            set
            {
                _selectedTemplate = value;
                RaisePropertyChanged("SelectedTemplate", "SelectedTemplateText", "IsTemplateFound");
            }
        }

        public string SelectedTemplateText
        {
            get
            {
                if (SelectedTemplate == null)
                    return "Не найден";
                // For example, FullName "Form A" with Revision 3 gives "Form A, (3)".
                return string.Format("{0}, ({1})", SelectedTemplate.FullName, SelectedTemplate.Revision);
            }
        }

        public bool IsTemplateFound { get { return SelectedTemplate != null; } }

        private PermissionOnEmptyRequest _request;
        public PermissionOnEmptyRequest Request
        {
            get { return _request; }
            set
            {
                _request = value;
                RaisePropertyChanged("Request");
            }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                RaisePropertyChanged("Description");
                // Only accept depends on Description; a refusal can be issued with it empty.
                CreateAcceptCommand.RaiseCanExecuteChanged();
            }
        }

        private string _kod;
        public string Kod
        {
            get { return _kod; }
            set
            {
                _kod = value;
                RaisePropertyChanged("Kod");
                // Kod is assigned by createAccept (a checksum) or createReject (empty) just before
                // getResponse copies it into the response.
                CreateAcceptCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand CreateAcceptCommand { get; set; }
        /// <summary>
        /// Storage gets the request and the response before the overwrite prompt. Answering No
        /// there leaves both saved but writes no file.
        /// </summary>
        private void onCreateAcceptCommand(object data)
        {
            MessageBoxResult result = System.Windows.MessageBox.Show("Вы уверены, что хотите сформировать разрешение?",
               "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (result == MessageBoxResult.No)
                return;
            // Each confirmed run appends the request; the list is not searched for it first.
            Storage.Instance.PermissionOnEmptyRequests.Receive.Add(Request);
            Storage.Instance.Save();
            var response = createAccept(Request);
            // SelectedMember is non-null here because canCreateAcceptCommand requires it.
            string folder = SelectedMember.UploadFolder.FullName;
            string fullname = Path.Combine(folder, response.FileName);
            if (File.Exists(fullname))
            {
                result = System.Windows.MessageBox.Show(string.Format("Файл разрешения {0} уже существует. Перезаписать?", fullname),
                   "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (result == MessageBoxResult.No)
                    return;
            }
            // SaveToFile gets only the folder; the file lands at fullname because the name comes
            // from response.FileName.
            response.SaveToFile(folder);

            // NameTo is SelectedMember.Name as set in getResponse, so the message names the
            // requester to mail the file to.
            MessageBoxWindow.Show(_owner, string.Format("Сформирован файл\r\n\"{0}\"\r\nДля завершения операции отправьте сформированный файл по почте пользователю системы\r\n\"{1}\"", folder, response.NameTo), "Мониторинг", MessageBoxButton.OK,
                MessageBoxImage.Asterisk, MessageBoxResult.OK, fullname);
            _owner.Close();
        }
        private bool canCreateAcceptCommand(object data)
        {
            // Accept needs both members and a non-empty Description.
            return SelectedMember != null && SelectedSubMember != null && !string.IsNullOrEmpty(Description);
        }
        public DelegateCommand CreateRejectCommand { get; set; }
        private void onCreateRejectCommand(object data)
        {
            MessageBoxResult result = System.Windows.MessageBox.Show("Вы уверены, что хотите сформировать отказ?",
               "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (result == MessageBoxResult.No)
                return;
            Storage.Instance.PermissionOnEmptyRequests.Receive.Add(Request);
            Storage.Instance.Save();
            var response = createReject(Request);
            string folder = SelectedMember.UploadFolder.FullName;
            string fullname = Path.Combine(folder, response.FileName);
            if (File.Exists(fullname))
            {
                result = System.Windows.MessageBox.Show(string.Format("Файл отказа {0} уже существует. Перезаписать?", fullname),
                   "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (result == MessageBoxResult.No)
                    return;
            }
            response.SaveToFile(folder);
            // This message shows the full file path, while the accept message shows only the
            // folder.
            System.Windows.MessageBox.Show(string.Format("Сформирован файл\r\n\"{0}\"\r\nДля завершения операции отправьте сформированный файл по почте пользователю системы\r\n\"{1}\"", fullname, response.NameTo), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            _owner.Close();
        }

        private bool canCreateRejectCommand(object data)
        {
            // Unlike accept, no Description is required.
            return SelectedMember != null && SelectedSubMember != null;
        }

        public DelegateCommand CloseCommand { get; set; }
        private void onCloseCommand(object data)
        {
            _owner.Close();
        }

        private bool canCloseCommand(object data)
        {
            return true;
        }
        /// <summary>
        /// Commands are created before Request and the selections are set because the
        /// SelectedMember and SelectedSubMember setters call RaiseCanExecuteChanged on them; if the
        /// order were reversed, those calls would hit null commands. SelectedTemplate stays null
        /// when no loaded template matches both the code and the revision, and the UI then shows
        /// "Не найден".
        /// </summary>
        public ResponseOnEmptyReportSimpleViewModel(ResponseOnEmptyReportSimpleWindow owner, PermissionOnEmptyRequest request, bool isReadonly = false)
        {
            _owner = owner;
            IsReadonly = isReadonly;
            CreateAcceptCommand = new DelegateCommand(onCreateAcceptCommand, canCreateAcceptCommand);
            CreateRejectCommand = new DelegateCommand(onCreateRejectCommand, canCreateRejectCommand);
            CloseCommand = new DelegateCommand(onCloseCommand, canCloseCommand);
            Request = request;
            Templates = new ObservableCollection<Template>();
            loadTemplates();
            SelectedTemplate = Templates.FirstOrDefault(a => a.Code == request.CodeTemplate && a.Revision == request.RevisionTemplate);

            Members = new ObservableCollection<Member>();

            // Members is filled with clones from the current user, but the selections below come
            // from a separately loaded collection. SelectedMember need not be one of the objects
            // in Members.
            foreach (var child in CurrentUser.Instance.ChildrenListWithUnderTransit)
                Members.Add(child.Clone(false));
            var members = Member.LoadCollection();
            // The response goes back to the requester, so the member is looked up by the request's
            // CodeFrom, skipping removed members.
            SelectedMember = Member.Find(members, a=>a.Code == Request.CodeFrom && !a.IsRemoved).FirstOrDefault();
            var submembers = Member.Find(members, a => a.Code == request.MemberCode && !a.IsRemoved);
            SelectedSubMember = submembers.FirstOrDefault();
        }
        private void loadTemplates()
        {
            
            // Searches all subfolders. The extension test is case-sensitive, so ".MRPT" files are
            // skipped. A missing folder makes GetFiles throw.
            string[] files = Directory.GetFiles(ConfigHelper.TemplateFolder, "*", SearchOption.AllDirectories);
            foreach (string file in files.Where(a => Path.GetExtension(a) == ".mrpt"))
            {
                Templates.Add(Template.ParseFromFile(file));
            }
        }
        private PermissionOnEmptyResponse createAccept(PermissionOnEmptyRequest request)
        {
            // The code is derived from the request's sender, receiver, template, revision, year
            // and interval, plus the sub-member's code and the Http transport, so a repeat answer
            // to the same request yields the same Kod.
            Kod = Converter.Utils.GenerateCheckSumForEmptyReport(Request.CodeFrom, Request.CodeTo, Request.CodeTemplate, Request.RevisionTemplate, SelectedSubMember.Code, TransportEnum.Http, Request.Year, Request.Interval, true);
            var response = getResponse(request);
            // The search runs before the new response is added, so it finds only earlier entries;
            // LastOrDefault picks the most recent. It matches on the same template, member, sender
            // (current user), recipient, interval, year and Kod.
            var response2 = LocalStorage.Storage.Instance.PermissionOnEmptyResponses.Send.LastOrDefault(a => a.CodeTemplate == request.CodeTemplate && a.RevisionTemplate == request.RevisionTemplate && a.MemberCode == request.MemberCode && a.CodeFrom == CurrentUser.Instance.Code && a.CodeTo == SelectedMember.Code && a.Interval.Equals(Request.Interval) && a.Year == Request.Year && a.Kod == Kod);
            // Accept always records the new response; a match only changes which message is shown.
            LocalStorage.Storage.Instance.PermissionOnEmptyResponses.Send.Add(response);
            LocalStorage.Storage.Instance.Save();
            if (response2 == null)
            {
                System.Windows.MessageBox.Show(string.Format("Сформированный код {0} зарегистрирован в системе", Kod), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                System.Windows.MessageBox.Show(string.Format("Сформированный код {0} уже зарегистрирован в системе {1}\r\n", Kod, response2.CreationDate), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
          
            return response;
        }
        private PermissionOnEmptyResponse createReject(PermissionOnEmptyRequest request)
        {
            // An empty Kod is what marks the response as a refusal.
            Kod = string.Empty;
            var response = getResponse(request);
            // With Kod empty, this matches any earlier refusal with the same template, member,
            // recipient, interval and year.
            var response2 = LocalStorage.Storage.Instance.PermissionOnEmptyResponses.Send.LastOrDefault(a => a.CodeTemplate == request.CodeTemplate && a.RevisionTemplate == request.RevisionTemplate && a.MemberCode == request.MemberCode && a.CodeFrom == CurrentUser.Instance.Code && a.CodeTo == SelectedMember.Code && a.Interval.Equals(Request.Interval.Clone()) && a.Year == Request.Year && a.Kod == Kod);
            if (response2 == null)
            {
                // A refusal is stored only when no matching one exists. The response is returned
                // either way, so the caller still writes the file.
                LocalStorage.Storage.Instance.PermissionOnEmptyResponses.Send.Add(response);
                LocalStorage.Storage.Instance.Save();
                System.Windows.MessageBox.Show(string.Format("Сформированный отказ зарегистрирован в системе", Kod), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // Only placeholder {1} is used, so the message shows the creation date of the
                // earlier refusal.
                System.Windows.MessageBox.Show(string.Format("Сформированный отказ уже зарегистрирован в системе {1}", Kod, response2.CreationDate), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return response;
        }
        /// <summary>
        /// Both callers pass Request, so request and Request refer to the same object here. The
        /// sender fields come from CurrentUser, the recipient fields from SelectedMember, and the
        /// member fields from SelectedSubMember.
        /// </summary>
        private PermissionOnEmptyResponse getResponse(PermissionOnEmptyRequest request)
        {
            // Needs SelectedMember and SelectedSubMember to be set. IdTo is
            // parsed from the member's string Id, so a non-GUID value throws FormatException.
            // Interval is cloned so the response does not share the request's instance.
            PermissionOnEmptyResponse response = new PermissionOnEmptyResponse()
            {
                Author = string.Format("{0}({1})", CurrentUser.Instance.OrganizationName, CurrentUser.Instance.ResponsibleFullName),
                CreationDate = DateTime.Now,
                Description = Description,
                Id = Guid.NewGuid(),
                IdPermissionOnEmptyRequest = request.Id,
                IdFrom = CurrentUser.Instance.IdOrganization,
                CodeTemplate = request.CodeTemplate,
                RevisionTemplate = request.RevisionTemplate,
                IdTo = new Guid(SelectedMember.Id),
                Interval = Request.Interval.Clone(),
                Kod = Kod,
                NameFrom = CurrentUser.Instance.OrganizationName,
                CodeFrom = CurrentUser.Instance.Code,
                NameTo = SelectedMember.Name,
                CodeTo = SelectedMember.Code,
                Transport = TransportEnum.Http,
                Year = Request.Year,
                MemberCode = SelectedSubMember.Code,
                MemberName = SelectedSubMember.Name
            };
            return response;
        }
    }
}
