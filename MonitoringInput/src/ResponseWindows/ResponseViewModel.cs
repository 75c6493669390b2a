/*
 * Builds a response code, or a refusal, for a value given by phone, and records both sides of the
 * exchange in local storage. The constructor loads every .mrpt template under the template folder
 * and clones the current user's child members into a list sorted by name. Picking a template
 * reloads its intervals from the template files, and every input the create commands depend on
 * re-queries their CanExecute. Each create command first stores a PwdRequest as though the
 * selected member had asked. It then stores a PwdResponse from the current user and reports
 * whether an identical response had been sent before.
 */
using Converter;
using Converter.Data;
using Converter.ExcelConvert;
using LocalStorage;
using MonitoringInput.Dialogs;
using MonitoringInput.Distribute;
using MonitoringInput.ExternalData;
using MonitoringInput.Incoming;
using Shared.Base;
using Shared.Command;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Xml.Linq;

namespace MonitoringInput.ResponseWindows
{
    public class ResponseViewModel : BasePropertyChanged
    {
        private ResponseWindow _owner;

        #region props

        #region Templates : ObservableCollection<Template> - Шаблоны

        private ObservableCollection<Template> _templates;
        /// <summary>
        /// Шаблоны
        /// </summary>
        public ObservableCollection<Template> Templates
        {
            get { return _templates; }
            set
            {
                _templates = value;
                RaisePropertyChanged("Templates");
            }
        }

        #endregion

        #region SelectedTemplate : Template - Выбранный шаблон

        private Template _selectedTemplate;
        /// <summary>
        /// Выбранный шаблон
        /// </summary>
        public Template SelectedTemplate
        {
            get { return _selectedTemplate; }
            set
            {
                _selectedTemplate = value;
                RaisePropertyChanged("SelectedTemplate");
                // Both create commands need a template, so their enabled state is refreshed here
                // and in each of the other input setters they check.
                CreateAcceptCommand.RaiseCanExecuteChanged();
                CreateRejectCommand.RaiseCanExecuteChanged();
                // Assigning null clears the selection without touching Intervals.
                if (SelectedTemplate != null)
                    findIntervals(SelectedTemplate);
            }
        }

        #endregion

        #region Row : int - Строка ячейки шаблона

        private int _row;
        /// <summary>
        /// Строка ячейки шаблона
        /// </summary>
        public int Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
                CreateAcceptCommand.RaiseCanExecuteChanged();
                CreateRejectCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region Col : int - Столбец ячейки шаблона

        private int _col;
        /// <summary>
        /// Столбец ячейки шаблона
        /// </summary>
        public int Col
        {
            get { return _col; }
            set
            {
                _col = value;
                RaisePropertyChanged("Col");
                CreateAcceptCommand.RaiseCanExecuteChanged();
                CreateRejectCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region Value : string - Устное значение

        private string _value;
        /// <summary>
        /// Устное значение
        /// </summary>
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
                CreateAcceptCommand.RaiseCanExecuteChanged();
                CreateRejectCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region Members : ObservableCollection<Member> - Организации

        private ObservableCollection<Member> _members;
        /// <summary>
        /// Организации
        /// </summary>
        public ObservableCollection<Member> Members
        {
            get { return _members; }
            set
            {
                _members = value;
                RaisePropertyChanged("Members");
            }
        }

        #endregion

        #region MembersView : ListCollectionView - Организации(представление)

        public ListCollectionView _membersView;
        /// <summary>
        /// Организации(представление)
        /// </summary>
        public ListCollectionView MembersView
        {
            get { return _membersView; }
            set
            {
                _membersView = value;
                RaisePropertyChanged("MembersView");
            }
        }

        #endregion

        #region SelectedMember : Member - Выбранная организация

        private Member _selectedMember;
        /// <summary>
        /// Выбранная организация
        /// </summary>
        public Member SelectedMember
        {
            get { return _selectedMember; }
            set
            {
                _selectedMember = value;
                RaisePropertyChanged("SelectedMember");
                CreateAcceptCommand.RaiseCanExecuteChanged();
                CreateRejectCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region Year : int - Год

        private int _year;
        /// <summary>
        /// Год
        /// </summary>
        public int Year
        {
            get { return _year; }
            set
            {
                _year = value;
                RaisePropertyChanged("Year");
                CreateAcceptCommand.RaiseCanExecuteChanged();
                CreateRejectCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region Intervals : ObservableCollection<Interval> - Интервалы

        private ObservableCollection<Interval> _intervals;
        /// <summary>
        /// Интервалы
        /// </summary>
        public ObservableCollection<Interval> Intervals
        {
            get { return _intervals; }
            set
            {
                _intervals = value;
                RaisePropertyChanged("Intervals");
            }
        }

        #endregion

        #region SelectedInterval : Interval - Выбранный интервал

        private Interval _selectedInterval;
        /// <summary>
        /// Выбранный интервал
        /// </summary>
        public Interval SelectedInterval
        {
            get { return _selectedInterval; }
            set
            {
                _selectedInterval = value;
                RaisePropertyChanged("SelectedInterval");
                CreateAcceptCommand.RaiseCanExecuteChanged();
                CreateRejectCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region Kod : string - Код

        /// <summary>
        /// Kod and Description go into the stored response but not into the command guards, so
        /// their setters do not refresh the commands.
        /// </summary>
        private string _kod;
        /// <summary>
        /// Код
        /// </summary>
        public string Kod
        {
            get { return _kod; }
            set
            {
                _kod = value;
                RaisePropertyChanged("Kod");
            }
        }

        #endregion

        #region Description : string - Описание

        private string _description;
        /// <summary>
        /// Описание
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        #endregion
        #endregion

        #region commands

        #region CreateAcceptCommand : DelegateCommand - Сформировать код ответа

        /// <summary>
        /// Сформировать код ответа
        /// </summary>
        public DelegateCommand CreateAcceptCommand { get; set; }

        private void onCreateAcceptCommand(object data)
        {
            // The cell holds the template coordinate and the spoken value that the code is
            // generated for.
            var cell = new Cell() { Col = Col, Row = Row, Value = Value };
            // The incoming request is stored and saved before the code is generated, so it stays
            // in storage even if generation throws.
            var request = registerRequest(cell);
            Storage.Instance.PwdRequests.Receive.Add(request);
            Storage.Instance.Save();
            // Kod has to be set before getResponse, which copies it into the response. The code is
            // derived from the cell, template, member, current user, phone transport, year and
            // interval.
            Kod = Converter.Utils.GenerateResponseKod(cell, SelectedTemplate.Id, SelectedMember.Code, CurrentUser.Instance.Code, TransportEnum.ByPhone, Year, SelectedInterval, true).ToString();

            #region history kod
            var response = getResponse(cell);
            // The lookup runs before the new response is appended, so it can only find an earlier
            // response with the same cell, sender, template, recipient, interval, year and code.
            // The newest such response supplies the date shown in the message.
            var history = Storage.Instance.PwdResponses.Send.LastOrDefault(a => a.Cell.Equals(cell) && a.CodeFrom == CurrentUser.Instance.Code && a.IdTemplate == SelectedTemplate.Id && a.CodeTo == SelectedMember.Code && a.Interval.Equals(SelectedInterval) && a.Year == Year && a.Kod == Kod);
            Storage.Instance.PwdResponses.Send.Add(response);
            Storage.Instance.Save();
            if (history == null)
                MessageBoxWindow.Show(_owner, string.Format("Сформированный код {0} зарегистрирован в системе", Kod), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
                MessageBoxWindow.Show(_owner, string.Format("Сформированный код {0} уже зарегистрирован в системе {1}", Kod, history.CreationDate), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Exclamation);

            #endregion
        }

        /// <summary>
        /// Enabled only when a template, a member and an interval are chosen, the value is
        /// non-empty, row and column are zero or more, and the year lies strictly between 2000 and
        /// 2100. So 2000 and 2100 are refused, while 2001 and 2099 are accepted.
        /// </summary>
        private bool canCreateAcceptCommand(object data)
        {
            return SelectedTemplate != null && Row > -1 && Col > -1 && !string.IsNullOrEmpty(Value) && Year > 2000 && Year < 2100 && SelectedInterval != null && SelectedMember != null;
        }

        #endregion

        #region CreateRejectCommand : DelegateCommand - Сформировать отказ

        /// <summary>
        /// Сформировать отказ
        /// </summary>
        public DelegateCommand CreateRejectCommand { get; set; }

        private void onCreateRejectCommand(object data)
        {
            // The refusal is stored with an empty Kod, so getResponse copies an empty code and the
            // history lookup matches only earlier refusals.
            Kod = "";
            var cell = new Cell() { Col = Col, Row = Row, Value = Value };
            var request = registerRequest(cell);
            Storage.Instance.PwdRequests.Receive.Add(request);
            Storage.Instance.Save();

            #region history kod
            var response = getResponse(cell);
            var history = Storage.Instance.PwdResponses.Send.LastOrDefault(a => a.Cell.Equals(cell) && a.CodeFrom == CurrentUser.Instance.Code && a.IdTemplate == SelectedTemplate.Id && a.CodeTo == SelectedMember.Code && a.Interval.Equals(SelectedInterval) && a.Year == Year && a.Kod == Kod);
            Storage.Instance.PwdResponses.Send.Add(response);
            Storage.Instance.Save();
            if (history == null)
                MessageBoxWindow.Show(_owner, string.Format("Сформированный отказ зарегистрирован в системе", Kod), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
                MessageBoxWindow.Show(_owner, string.Format("Сформированный отказ уже зарегистрирован в системе {1}", Kod, history.CreationDate), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Exclamation);

            #endregion
        }

        private bool canCreateRejectCommand(object data)
        {
            // Same guard as the accept command, so both buttons are enabled together.
            return SelectedTemplate != null && Row > -1 && Col > -1 && !string.IsNullOrEmpty(Value) && Year > 2000 && Year < 2100 && SelectedInterval != null && SelectedMember != null;
        }

        #endregion

        #region CloseCommand : DelegateCommand - Закрыть

        /// <summary>
        /// Закрыть
        /// </summary>
        public DelegateCommand CloseCommand { get; set; }

        private void onCloseCommand(object data)
        {
            _owner.Close();
        }

        private bool canCloseCommand(object data)
        {
            return true;
        }
        #endregion

        #region FindMemberCommand : DelegateCommand - Поиск организации

        /// <summary>
        /// Поиск организации
        /// </summary>
        public DelegateCommand FindMemberCommand { get; set; }

        /// <summary>
        /// Opens the member picker modally over the same Members list; a Cancel result leaves
        /// SelectedMember unchanged.
        /// </summary>
        private void onFindMemberCommand(object data)
        {
            var m = new SelectMemberWindow();
            var f = new SelectMemberViewModel(m, Members);
            m.ViewModel = f;
            m.Owner = _owner;
            m.ShowDialog();
            if (f.Result == MessageBoxResult.Cancel)
                return;
            if (f.SelectedMember != null)
                SelectedMember = Members.SingleOrDefault(a => a.Id == f.SelectedMember.Id);
        }

        private bool canFindMemberCommand(object data)
        {
            return true;
        }

        #endregion

        #endregion

        public ResponseViewModel(ResponseWindow owner)
        {
            _owner = owner;

            #region Init

            Templates = new ObservableCollection<Template>();
            Members = new ObservableCollection<Member>();
            Intervals = new ObservableCollection<Interval>();
            // This is the default view of Members, so any control bound to Members also sees the
            // sort by Name.
            MembersView = (ListCollectionView)CollectionViewSource.GetDefaultView(Members);
            MembersView.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));

            CreateAcceptCommand = new DelegateCommand(new Action<object>(onCreateAcceptCommand), new Func<object, bool>(canCreateAcceptCommand));
            CreateRejectCommand = new DelegateCommand(new Action<object>(onCreateRejectCommand), new Func<object, bool>(canCreateRejectCommand));
            CloseCommand = new DelegateCommand(new Action<object>(onCloseCommand), new Func<object, bool>(canCloseCommand));
            FindMemberCommand = new DelegateCommand(new Action<object>(onFindMemberCommand), new Func<object, bool>(canFindMemberCommand));
            #endregion


            // Subfolders are searched too, and only files whose extension is exactly .mrpt are
            // kept. The comparison is case-sensitive, so a file ending in .MRPT is skipped.
            string[] files = Directory.GetFiles(ConfigHelper.TemplateFolder, "*", SearchOption.AllDirectories);
            foreach (var f in files.Where(a => Path.GetExtension(a) == ".mrpt"))
                Templates.Add(Template.ParseFromFile(f));

            // Each member is added as the result of Clone(false) rather than as the original
            // object from the user's list.
            foreach (var f in CurrentUser.Instance.ChildrenListWithUnderTransit)
                Members.Add(f.Clone(false));
        }

        /// <summary>
        /// найти возможные интервалы
        /// </summary>
        /// <param name="t"></param>
        private void findIntervals(Template t)
        {
            // Rescans all template files instead of reading the Template object. A file counts
            // when its Models element has a GUID attribute equal to the template's Id; files
            // without Models are skipped. Intervals from every matching file that has a Period
            // element are appended to the cleared list.
            Intervals.Clear();
            var files = Directory.GetFiles(ConfigHelper.TemplateFolder, "*", SearchOption.AllDirectories).Where(a => Path.GetExtension(a) == ".mrpt");
            foreach (var s in files)
            {
                XElement x1 = XElement.Parse(Converter.Utils.ReadFile(s));
                XElement models = x1.Element("Models");
                if (models == null)
                    continue;
                // new Guid throws FormatException if the attribute value is not a GUID string.
                if (t.Id != new Guid(models.Attribute("GUID").Value))
                    continue;

                if (x1.Element("Period") != null)
                {
                    foreach (XElement xi in x1.Element("Period").Element("Intervals").Elements("Interval"))
                        Intervals.Add(Interval.Parse(xi));

                    // With exactly one interval it is selected automatically; with several, the
                    // user has to choose one.
                    if (Intervals.Count == 1)
                        SelectedInterval = Intervals[0];
                }
            }
        }

        /// <summary>
        /// Describes the outgoing response from the current user to the selected member. Cell and
        /// Interval are taken through Clone. IdTo parses the member's string Id, so an Id that is
        /// not a GUID throws FormatException. The report and request ids are left as Guid.Empty.
        /// </summary>
        private PwdResponse getResponse(Cell cell)
        {
            var response = new PwdResponse()
            {
                Author = string.Format("{0}({1})", CurrentUser.Instance.OrganizationName, CurrentUser.Instance.ResponsibleFullName),
                Cell = cell.Clone(),
                CreationDate = DateTime.Now,
                Description = Description,
                Id = Guid.NewGuid(),
                IdFrom = CurrentUser.Instance.IdOrganization,
                IdReport = Guid.Empty,
                IdRequest = Guid.Empty,
                IdTemplate = SelectedTemplate.Id,
                IdTo = new Guid(SelectedMember.Id),
                Interval = SelectedInterval.Clone(),
                Kod = Kod,
                NameFrom = CurrentUser.Instance.OrganizationName,
                CodeFrom = CurrentUser.Instance.Code,
                NameTo = SelectedMember.Name,
                CodeTo = SelectedMember.Code,
                ReportName = SelectedTemplate.FullName,
                Transport = TransportEnum.ByPhone,
                CodeTemplate = SelectedTemplate.Code,
                Year = Year
            };
            return response;
        }

        /// <summary>
        /// Mirrors getResponse with the direction reversed: the selected member is the sender and
        /// the current user the recipient, with a fixed description and phone transport. Unlike the
        /// response, the request keeps the cell object passed in instead of a clone.
        /// </summary>
        private PwdRequest registerRequest(Cell cell)
        {
            var request = new PwdRequest
           {
               Author = SelectedMember.Name,
               Cell = cell,
               CodeFrom = SelectedMember.Code,
               CodeTemplate = SelectedTemplate.Code,
               CodeTo = CurrentUser.Instance.Code,
               CreationDate = DateTime.Now,
               Description = "Устный текст по телефону",
               Id = Guid.NewGuid(),
               IdFrom = new Guid(SelectedMember.Id),
               IdReport = Guid.Empty,
               IdTemplate = SelectedTemplate.Id,
               IdTo = CurrentUser.Instance.IdOrganization,
               Interval = SelectedInterval.Clone(),
               NameFrom = SelectedMember.Name,
               NameTo = CurrentUser.Instance.OrganizationName,
               ReportName = SelectedTemplate.FullName,
               Transport = TransportEnum.ByPhone,
               Year = Year
           };
            return request;
        }
    }
}
