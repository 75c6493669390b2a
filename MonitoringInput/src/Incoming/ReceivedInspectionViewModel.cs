/*
 * Drives a WPF window that shows, for one report template, year and interval, which subordinate
 * organizations have sent reports and what state those reports are in. Picking a template runs
 * fillYears. Its Year setter rebuilds Intervals, and the SelectedInterval setter then starts
 * fillMembersAsync. A BackgroundWorker classifies each organization from local storage and report
 * files and hands clones to the UI thread. On success, a second worker compares the latest
 * consolidated report with each organization's newest file. FillMemberIsExecuting is the shared
 * busy flag that blocks a new fill and disables commands while either worker runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using Shared.Base;
using System.Collections.ObjectModel;
using System.Windows.Data;
using MonitoringInput.Wrappers;
using Converter;
using MonitoringInput.Distribute;
using ReportData;
using ExcelConvert = Converter.ExcelConvert;
using WordWork;
using LocalStorage;
using MonitoringInput.Dialogs;
using Shared.Command;
using Converter.Data;
using MonitoringInput.Outgoing;
using MonitoringInput.ExternalData;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;

namespace MonitoringInput.Incoming
{
    /// <summary>
    /// The selection state (template wrapper, year, interval) lives in fields whose setters chain
    /// into one another, so assigning a property here can rebuild years, intervals and the member
    /// list. Code that needs to set a value without that cascade writes the backing field and
    /// raises the notification by hand, as the constructor does.
    /// </summary>
    public class ReceivedInspectionViewModel : BasePropertyChanged
    {
        /// <summary>
        /// Static lock shared by SaveInspectionValues and ReadInspectionValues, so reads and writes
        /// of the InspectionStartSettings element in Storage.Instance.Service never interleave,
        /// whichever instance or thread calls them.
        /// </summary>
        public static object __locker=new object();
        /// <summary>
        /// Per-instance lock held for the whole body of fillMembersWorker_DoWork, so two fill
        /// workers started by the same view model run their member loops one after the other rather
        /// than together.
        /// </summary>
        private object _locker = new object();
        /// <summary>Сущность для определния формы инспектирования</summary>
        /// <param name="templates">Шаблоны</param>
        /// <param name="idTemplate">Выбранный шаблон</param>
        /// <param name="user">Текущий пользователь</param>
        public ReceivedInspectionViewModel(ReceivedInspectionWindow owner, IEnumerable<CommonWrapper> commonWrappers, Guid idTemplate, BaseUser user)
        {
            // These receive the selection saved by SaveInspectionValues; templateCode stays null
            // when nothing was saved, which picks the idTemplate branch below.
            string templateCode;
            int year;
            ExcelConvert.Interval intervalStr;

            _owner = owner;
            _user = user;

            // Intervals must exist before any property setter runs, because the Year setter calls
            // fillIntervals2, which clears and refills this collection.
            Intervals = new ObservableCollection<ExcelConvert.Interval>();

            // Each incoming wrapper is added through its Clone result; the rest of the class reads
            // only CommonWrappers, never the commonWrappers argument.
            CommonWrappers = new ObservableCollection<CommonWrapper>();
            foreach (var w in commonWrappers)
                CommonWrappers.Add(w.Clone());

            // Every command is created before the first property setter runs, because the setters
            // of SelectedInterval, SelectedMemberWrapper and FillMemberIsExecuting call
            // RaiseCanExecuteChanged on these objects.
            OpenLastReportCommand = new DelegateCommand(onOpenLastReportCommand, canOpenLastReportCommand);

            Members = new ObservableCollection<MemberWrapper>();
            // The list binds to this default view of Members, so the sort set by
            // AddSortDescription stays in force as the workers add items to Members.
            MembersView = (ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(Members);

            ConsolidateCommand = new DelegateCommand(onConsolidateCommand, canConsolidateCommand);
            ExitCommand = new DelegateCommand(onExitCommand, canExitCommand);
            ShowMemberNoReportCommand = new DelegateCommand(onShowMemberNoReportCommand, canShowMemberNoReportCommand);
            ShowHistoryCommand = new DelegateCommand(onShowHistoryCommand, canShowHistoryCommand);
            ToWordCommand = new DelegateCommand(onToWordCommand, canToWordCommand);
            ClosePeriodCommand = new DelegateCommand(onClosePeriodCommand, canClosePeriodCommand);
            ShowReportsHistoryCommand = new DelegateCommand(onShowReportsHistoryCommand, canShowReportsHistoryCommand);

            Years = new ObservableCollection<int>();

            // Reads under the static lock; on an empty store the out values are null, 0 and null.
            ReadInspectionValues(out templateCode, out year, out intervalStr);
            if (!string.IsNullOrEmpty(templateCode))
            {
                // The saved selection is matched by Code only, so the first wrapper in the list
                // with that code wins, whatever its revision. If none matches, the field stays
                // null and fillYears returns at once.
                _selectedCommonWrapper = CommonWrappers.FirstOrDefault(a => (a.Data as Template).Code == templateCode);
                // Written to the field without side effects; fillYears below still assigns Year
                // again through the property when a wrapper was found.
                _year = year;
                // fillYears sets Year, which refills Intervals; member fills are held back
                // meanwhile. The saved interval can be looked up only after that.
                FillMemberIsExecuting = true;
                fillYears();
                FillMemberIsExecuting = false;
                // Assigned to the field; the member list for the saved interval is filled once at
                // the end of the constructor.
                _selectedInterval = Intervals.FirstOrDefault(a => a.Equals(intervalStr));
                // The three fields were set directly, bypassing their setters, so the bindings are
                // told about them here.
                RaisePropertyChanged("SelectedCommonWrapper", "Year", "SelectedInterval");
            }
            else
            {                
                // The setter cascades: fillYears sets Year, Year calls fillIntervals2, and the
                // SelectedInterval setter starts the fill worker, which sets
                // FillMemberIsExecuting. The Year setter's own fillMembersAsync call and the one
                // on the last line of this constructor then return at once because that flag is
                // set.
                SelectedCommonWrapper = CommonWrappers.FirstOrDefault(a => (a.Data as Template).Id == idTemplate);
            }
            // On a fresh view the sort list is empty, so this sets an ascending sort by
            // organization name.
            AddSortDescription("Data.Name");
            // On the saved-settings path this is the single fill of the member list; on the other
            // path it returns because a fill is already running.
            fillMembersAsync();
        }

        /// <summary>
        /// Builds the years a template revision covers: from its own start year up to, but not
        /// including, the start year of the next revision with the same code. The next revision's
        /// start year is added too when that revision starts after January. Example: current
        /// revision starts in March 2015 and the next in April 2018, giving 2015, 2016, 2017 and
        /// 2018; if the next one started in January 2018, 2018 would be left out. With no next
        /// revision the list runs to 2049.
        /// </summary>
        private void fillYears()
        {
            if (SelectedCommonWrapper == null)
                return;
            // Years is only cleared when a wrapper is selected; with none, the old list stays as
            // it was.
            Years.Clear();
            Template currTemplate;
            Template nextTemplate;
            getCurrAndNextTemplates(SelectedCommonWrapper.Data as Template,
                out currTemplate, out nextTemplate);

            // No newer revision with the same code exists, so the range is open-ended up to the
            // fixed upper bound.
            if (nextTemplate == null)
            {
                for (int year = currTemplate.StartedAt.Year; year < 2050; year++)
                    Years.Add(year);
            }
            else
            {
                for (int year = currTemplate.StartedAt.Year; year < nextTemplate.StartedAt.Year; year++)
                    Years.Add(year);

                // When the next revision starts after January, the current revision still governs
                // the early months of that year, so that year is offered as well.
                if (nextTemplate.StartedAt.Month > 1)
                    Years.Add(nextTemplate.StartedAt.Year);
            }
            
            // The revision's last year is taken when the current year is not in the range; setting
            // it refills intervals and members.
            Year = Years.Contains(DateTime.Now.Year) ? DateTime.Now.Year : Years.LastOrDefault();
        }

        /// <summary>
        /// Finds the selected revision and the next revision of the same template code. All
        /// templates in CommonWrappers whose code matches (by Template.CodeEquals) are sorted by
        /// StartedAt, the one with the selected revision is located, and the item after it, if any,
        /// is the next revision; tItemNext_ is null when the selected one starts last.
        /// </summary>
        private void getCurrAndNextTemplates(Template selectedTemplate, out Template tItemCurr_, out Template tItemNext_)
        {
            List<Template> items = CommonWrappers
                                    .Select(w => new { w = w, t = w.Data as Template })
                                    .Where(a => Template.CodeEquals(a.t.Code, selectedTemplate.Code))
                                    .OrderBy(a => a.t.StartedAt)
                                    .Select(a => a.t).ToList();

            Template tItemNext = null;
            // First throws InvalidOperationException when no same-code template carries the
            // selected revision.
            Template tItemCurr = items.First(a => Template.CodeEquals(a.Code, selectedTemplate.Code)
                                                    && a.Revision == selectedTemplate.Revision);

            // Example: three revisions of one code starting in 2012, 2015 and 2018 with the 2015
            // one selected gives index 1, so the 2018 revision is returned as next.
            var index = items.IndexOf(tItemCurr);
            if (index + 1 < items.Count) tItemNext = items[index + 1];

            tItemCurr_=tItemCurr;
            tItemNext_=tItemNext;            
        }

        /// <summary>
        /// Rebuilds Intervals from the Period element of the selected template's file, keeping only
        /// intervals whose start date in Year falls on or after the current revision's StartedAt
        /// and, when a next revision exists, before its StartedAt. Example: revision starting 1
        /// March 2015, quarterly intervals starting on 1 January, 1 April, 1 July and 1 October,
        /// Year 2015, no next revision: the January interval is dropped and the other three are
        /// kept.
        /// </summary>
        private void fillIntervals2()
        {
            if (SelectedCommonWrapper == null)
                return;
            Template template = SelectedCommonWrapper.Data as Template;
            Intervals.Clear();

            Template tItemCurr;
            Template tItemNext;
            getCurrAndNextTemplates(template, out tItemCurr, out tItemNext);            

            //только для новых форм
            var xml = XElement.Parse(Converter.Utils.ReadFile(SelectedCommonWrapper.FullFileName));
            var xPeriod = xml.Element("Period");
            var period = ExcelConvert.Period.Parse(xPeriod);
            // Year is 0 when Years was empty; the loop is then skipped, Intervals stays empty and
            // SelectedInterval becomes null.
            if (Year != 0)
            foreach (var item in period.Intervals)
            {
                // Throws ArgumentOutOfRangeException when the interval starts 29
                // February in a non-leap year.
                DateTime start = new DateTime(Year, item.Start.Month, item.Start.Day);

                // Intervals that start before this revision took effect belong to the previous
                // revision and are skipped.
                if (start < tItemCurr.StartedAt) continue;

                if (tItemNext != null)
                {
                    // Intervals starting on or after the next revision's StartedAt belong to that
                    // revision and are not added.
                    if (start < tItemNext.StartedAt)
                        Intervals.Add(item.Clone());
                }
                else
                {
                    Intervals.Add(item.Clone());
                }
            }

            // Always assigns, even null for an empty list, and the SelectedInterval setter then
            // refills the member list for the new interval.
            SelectedInterval = Intervals.FirstOrDefault();
        }

        #region IsExists properties

    
        /// <summary>
        /// Both compatibility flags start true and raise a change notification only when the value
        /// actually changes.
        /// </summary>
        private bool _isCompatibleTemplate = true;
        public bool IsCompatibleTemplate
        {
            get { return _isCompatibleTemplate; }
            set
            {
                if (_isCompatibleTemplate == value) return;
                _isCompatibleTemplate = value;
                RaisePropertyChanged("IsCompatibleTemplate");
            }
        }

        private bool _isCompatibleInterval = true;
        public bool IsCompatibleInterval
        {
            get { return _isCompatibleInterval; }
            set
            {
                if (_isCompatibleInterval == value) return;
                _isCompatibleInterval = value;
                RaisePropertyChanged("IsCompatibleInterval");
            }
        }

        /// <summary>
        /// Set by the scan completion to whether any member is flagged with new reports; unlike the
        /// flags above, it notifies even when the value is unchanged.
        /// </summary>
        private bool _isExistsNewReports;
        public bool IsExistsNewReports
        {
            get { return _isExistsNewReports; }
            set
            {
                _isExistsNewReports = value;
                RaisePropertyChanged("IsExistsNewReports");
            }
        }

        #endregion

        #region IsVisible properties
        #region IsVisibleClosePeriod Property
        public bool IsVisibleClosePeriod
        {
            // Closing a period is offered only at the Top application level;
            // canClosePeriodCommand applies the same check.
            get { return MonitoringInput.ExternalData.CurrentUser.Instance.AppLevel== AppLevelEnum.Top; }
        }
        #endregion
        #region IsVisibleSelectData Property
        /// <summary>
        /// Cleared while a fill or scan worker runs, and set again when that worker completes.
        /// </summary>
        private bool _isEnableSelectData = true;
        public bool IsEnableSelectData
        {
            get { return _isEnableSelectData; }
            set
            {
                _isEnableSelectData = value;
                RaisePropertyChanged("IsEnableSelectData");
            }
        }
        #endregion

        #region FillMemberIsExecuting Property
        /// <summary>
        /// Shared busy flag for both background workers. While true, fillMembersAsync returns at
        /// once, and the Word, Exit and Consolidate commands are disabled; the setter makes them
        /// re-query CanExecute on every assignment.
        /// </summary>
        private bool _fillMemberIsExecuting = false;
        public bool FillMemberIsExecuting
        {
            get { return _fillMemberIsExecuting; }
            set
            {
                _fillMemberIsExecuting = value;
                RaisePropertyChanged("FillMemberIsExecuting");

                ToWordCommand.RaiseCanExecuteChanged();
                ExitCommand.RaiseCanExecuteChanged();
                ConsolidateCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion
        /// <summary>
        /// Keeps scanOnNewReportsAsync from starting a second scan while one is still running; it
        /// is set when a scan starts and cleared in its completion handler.
        /// </summary>
        bool _isScanOnNewReportsExecuting = false;

        #endregion

        #region Command
        #region OpenLastReportCommand Propetry
        public DelegateCommand OpenLastReportCommand { get; set; }
        #region OpenLastReportCommand Method
        /// <summary>
        /// Opens the selected member's last received report in ReportWindow. When
        /// ReportHelper.GetLastReportFile returns null, a message shows the report's name, code,
        /// year, interval name and revision in place of opening it. Runs only when
        /// canOpenLastReportCommand allows it, so SelectedMemberWrapper is set and has a report.
        /// </summary>
        private void onOpenLastReportCommand(object data)
        {
            var fileName = ReportHelper.GetLastReportFile(SelectedMemberWrapper.LastReport, _user);
            if (fileName==null)
            {
                MessageBox.Show(string.Format(@"Файл отчета для выбранного шаблона
""{0}""
(шифр=""{1}"", версия=""{4}"")
за период ""{2}, {3}""
не найден.

Но в системе зарегистрирована информация, что такой отчет был принят.
Возможно файл был физически удален с диска.
Рекомендуется повторно запросить файл у поставщика данных",
                    SelectedMemberWrapper.LastReport.FullName,
                    SelectedMemberWrapper.LastReport.Code,
                    SelectedMemberWrapper.LastReport.Year,
                    SelectedMemberWrapper.LastReport.Period.Interval.Name,
                    SelectedMemberWrapper.LastReport.Revision), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
        
            }
            // Loads the report object from the found file and opens it modally, owned by this
            // window.
            var obj = new ReportObjLocal(fileName).ro;
            var dlg = new ReportWindow(obj, _user);
            dlg.Owner = _owner;
            dlg.ShowDialog();
        }
        #endregion
        #region canOpenLastReportCommand Method
        private bool canOpenLastReportCommand(object data)
        {
            return SelectedMemberWrapper != null && SelectedMemberWrapper.HasReport;
        }
        #endregion
        #endregion

        #region ConsolidateCommand Property
        public DelegateCommand ConsolidateCommand { get; set; }
        #region ConsolidateCommand Method
        /// <summary>
        /// Builds a consolidated report for the current user's organization. The user confirms
        /// first if any member lacks a report. The organization is then located by the user's code
        /// in the hierarchy, which must yield exactly one match. Its children's reports are summed
        /// into new report data for the selected template file, year and interval, and the result
        /// opens in ReportWindow. After that window closes, a scan runs so the new consolidated
        /// report is compared with members' reports. Any exception is logged and shown.
        /// </summary>
        private void onConsolidateCommand(object data)
        {
            try
            {
                // HasReport is judged per member wrapper; the question defaults to No, so closing
                // the box without a choice cancels.
                var noReportMembers = Members.Where(a => !a.HasReport);

                if (noReportMembers.Any())
                {
                    var result = MessageBox.Show("Не все подотчетные организации прислали отчет. Вы хотите продолжить?", "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

                    if (result == MessageBoxResult.No) return;
                }

                var members = Distribute.Member.LoadCollection();
                var childs = Distribute.Member.Find(members, a => a.Code == _user.Code);

                if (!childs.Any())
                    throw new InvalidOperationException(string.Format("В иерархии организаций не найдена организация с кодом {0}", _user.Code));

                // The lookup may return several organizations with the same code; both zero and
                // more than one end in the catch block with an explanatory message.
                if (childs.ToList().Count > 1)
                    throw new InvalidOperationException(string.Format("В иерархии организаций найдено более одной организации с кодом {0}", _user.Code));

                var child = childs.Single();



                //Формирование консолидированного отчета

                var reportData = ReportHelper.GetReportDataForCreateNew(SelectedCommonWrapper.FullFileName, Year, SelectedInterval, _user);
                // Sums the children's reports into the freshly created report data, using the
                // hierarchy node found above for the user's organization.
                var da = ReportWindow.SumReport(
                    reportData,
                    child);

                var dlg = new ReportWindow(da, _user);
                dlg.Owner = _owner;
                dlg.ShowDialog();


                // A rescan runs even when the user closed ReportWindow without saving, so the
                // new-report flags reflect whatever consolidated file is now in the report folder.
                scanOnNewReportsAsync();
            }
            catch (Exception ex)
            {
                Logger.Instance.Save(ex, "Ошибка формирования консолидированного отчета");
                MessageBox.Show(string.Format("Ошибка формирования консолидированного отчета: {0}", ex.Message), "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private bool canConsolidateCommand(object data)
        {
            return !FillMemberIsExecuting;
        }
        #endregion

        #endregion

        #region ToWordCommand Property
        public DelegateCommand ToWordCommand { get; set; }
        #region ToWordCommand Method
        /// <summary>
        /// Writes into a new Word document the organizations that have not sent a report for the
        /// selected interval and year. The header names the user's organization, the interval, the
        /// year and the current time as day.month.year hours:minutes:seconds with zero padding. One
        /// line follows per member whose status is NoReport or Undefined, then a total line.
        /// </summary>
        private void onToWordCommand(object data)
        {
            var word = WordWork.TWordWork.GetWordWork();
            string sPath = "";
            word.AddDocument(sPath);
            var date = DateTime.Now;
            var sDate = string.Format("{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}", date.Day, date.Month, date.Year, date.Hour, date.Minute, date.Second);
            word.TypeText(string.Format(@"Список организаций не приславших отчет для ""{0}"" за отчетный период {1} {2} по состоянию на {3}", _user.OrganizationName, SelectedInterval.Name, Year, sDate));
            word.PressEnter();
            word.PressEnter();

            int memberCount = 0;

            // Undefined members are included, which covers the list shown when no interval was
            // chosen and members that matched no status branch in the fill.
            foreach (var item in Members.Where(a => a.MonitorStatus == MonitorStatusEnum.NoReport || a.MonitorStatus == MonitorStatusEnum.Undefined))
            {
                word.TypeText(string.Format("{0}", item.Data.Name));
                word.PressEnter();
                memberCount++;
            }

            word.PressEnter();
            word.TypeText(string.Format("Всего организаций: {0}", memberCount));
            word.PressEnter();

            // Word is shown only after all text is typed.
            word.Visible = true;
        }

        /// <summary>
        /// Requires an interval because the header text reads SelectedInterval.Name.
        /// </summary>
        public bool canToWordCommand(object data)
        {
            return !FillMemberIsExecuting && SelectedInterval != null;
        }
        #endregion
        #endregion

        #region ClosePeriodCommand Property
        public DelegateCommand ClosePeriodCommand { get; set; }

        #region ClosePeriodCommand Method

        /// <summary>
        /// Closes the reporting period by writing a ClosePeriod ticket to every member. Members
        /// without a report, with an error or with an incomplete consolidated report are counted
        /// first, and if any exist the user must confirm. One ticket is built and its body edited
        /// in TicketEditWindow, where Cancel stops everything. Per member, a clone of the ticket is
        /// addressed to that member, registered in Storage.Instance.Tickets.Send and saved into the
        /// member's upload folder. Storage is saved once, after the loop.
        /// </summary>
        private void onClosePeriodCommand(object data)
        {
            // Only three statuses count toward the warning; Undefined and FileNotFound members do
            // not trigger the question.
            int noReportMemberCount = Members.Count(a => a.MonitorStatus == MonitorStatusEnum.NoReport);
            int reportWithErrorCount = Members.Count(a => a.MonitorStatus == MonitorStatusEnum.ReportWithError);
            int reportMissingAnyChildrenCount = Members.Count(a => a.MonitorStatus == MonitorStatusEnum.ReportMissingAnyChildren);

            if (noReportMemberCount > 0 || reportWithErrorCount > 0 || reportMissingAnyChildrenCount > 0)
            {
                var result = MessageBox.Show(string.Format("Среди подотчетных организаций найдено:\r\n\r\nНе приславших отчет: {0}\r\nПриславших отчет с ошибкой: {1}\r\nПриславших не полный консолидированный отчет: {2}\r\n\r\nВы уверены, что хотите закрыть отчетный период?",
                    noReportMemberCount,
                    reportWithErrorCount,
                    reportMissingAnyChildrenCount), "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

                if (result == MessageBoxResult.No)
                    return;
            }

            Ticket ticket = new Ticket();
            ticket.CodeFrom = _user.Code;
            ticket.CodeTo = "";
            ticket.CreationDate = DateTime.Now;
            ticket.Data = string.Format("Закрытие отчетного периода \"{0} {1}\"", SelectedInterval.Name, Year);
            ticket.Id = Guid.NewGuid();
            ticket.IdFrom = _user.IdOrganization;
            ticket.IdTo = Guid.Empty;
            ticket.NameFrom = _user.OrganizationName;
            ticket.NameTo = "";
            // The period holds a clone of the selected interval, so later changes to
            // SelectedInterval do not reach the ticket.
            ticket.Period = new ExcelConvert.Period() { Year = Year, Interval = SelectedInterval.Clone(), IsFake = false };
            ticket.SourceData = SelectedCommonWrapper.Data as Template;
            ticket.TicketType = TicketTypeEnum.ClosePeriod;

            //Заполнение тела новой квитанции о закрытии периода
            var win = new TicketEditWindow();
            var vm = new TicketEditViewModel(win, ticket);
            win.ViewModel = vm;
            win.Owner = _owner;
            win.ShowDialog();

            if (vm.Result == MessageBoxResult.Cancel)
                return;

            foreach (var m in Members)
            {
                //создаем уникальные квитанции
                Ticket t = ticket.Clone() as Ticket;

                t.NameTo = m.Data.Name;
                t.CodeTo = m.Data.Code;
                // Member Id is a string here, and Guid's constructor throws FormatException if it
                // is not a valid GUID.
                t.IdTo = new Guid(m.Data.Id);

                // The path depends on the ticket's FileName, which is read after the recipient
                // fields are set on the clone.
                string fullName = System.IO.Path.Combine(m.Data.UploadFolder.FullName, t.FileName);

                // The overwrite question defaults to Yes; answering No skips this member, so it
                // gets no ticket in storage or on disk.
                if (File.Exists(fullName))
                {
                    var res = MessageBox.Show(string.Format(@"Файл
""{0}""
уже существует.

Перезаписать?", fullName), "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                    if (res == MessageBoxResult.No)
                    {
                        continue;
                    }
                    // Read-only attributes are cleared first because File.Delete throws
                    // UnauthorizedAccessException on a read-only file.
                    File.SetAttributes(fullName, FileAttributes.Normal);
                    File.Delete(fullName);

                }
                // The ticket is registered in the send list before its file is written; the list
                // is persisted only by Storage.Instance.Save after the loop.
                Storage.Instance.Tickets.Send.Add(t);
                
                t.SaveToFile(m.Data.UploadFolder.FullName);
            }

            Storage.Instance.Save();

            // The message points to ConfigHelper.OutgoingDownLevelFolder and is shown whether or
            // not some members were skipped above.
            MessageBox.Show(string.Format(@"В подкаталогах каталога
""{0}"" для всех подотчетных организаций сформирован файл квитанции о закрытии отчетного периода.

Для завершения операции отправьте сформирвоаннае файлы соответствующим адресатам", ConfigHelper.OutgoingDownLevelFolder), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Same Top-level check as IsVisibleClosePeriod, so the command is only enabled at that
        /// application level.
        /// </summary>
        private bool canClosePeriodCommand(object data)
        {
            return MonitoringInput.ExternalData.CurrentUser.Instance.AppLevel== AppLevelEnum.Top;
        }
        #endregion
        #endregion

        #region ExitCommand Property
        public DelegateCommand ExitCommand { get; set; }
        private void onExitCommand(object data)
        {
            _owner.Close();
        }

        /// <summary>
        /// Closing is blocked while a fill or scan worker runs, since their completion handlers
        /// touch _owner.
        /// </summary>
        private bool canExitCommand(object data)
        {
            return !FillMemberIsExecuting;
        }
        #endregion

        #region ShowMemberNoReportCommand Property
        public DelegateCommand ShowMemberNoReportCommand { get; set; }

        /// <summary>
        /// Lists the child organizations that the member's last consolidated report marks as not
        /// loaded; the fill worker collects them from Child elements whose IsLoad is false.
        /// </summary>
        private void onShowMemberNoReportCommand(object data)
        {
            var dlg = new MemberListWindow();
            dlg.ViewModel = new MemberListViewModel(dlg, SelectedMemberWrapper.NoReportMembers);
            dlg.Owner = _owner;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Enabled only for members in ReportMissingAnyChildren status, the only status for which
        /// the fill adds to NoReportMembers.
        /// </summary>
        private bool canShowMemberNoReportCommand(object data)
        {
            if (SelectedMemberWrapper == null)
                return false;
            return SelectedMemberWrapper.MonitorStatus == MonitorStatusEnum.ReportMissingAnyChildren;
        }
        #endregion

        #region ShowHistoryCommand Property
        public DelegateCommand ShowHistoryCommand { get; set; }

        /// <summary>
        /// Shows the password requests and responses, tickets and reports that
        /// getLocalStorageActivityItems collected for the member during the fill.
        /// </summary>
        private void onShowHistoryCommand(object data)
        {
            var dlg = new HistoryWindow();
            dlg.ViewModel = new HistoryViewModel(dlg, SelectedMemberWrapper.LocalStorageActivityItems, _user);
            dlg.Owner = _owner;
            dlg.ShowDialog();
        }

        /// <summary>
        /// getLocalStorageActivityItems returns null when nothing was found for a member, and this
        /// command is disabled for such members.
        /// </summary>
        private bool canShowHistoryCommand(object data)
        {
            if (SelectedMemberWrapper == null)
                return false;
            return SelectedMemberWrapper.HasLocalStorageActivityItems;
        }
        #endregion

        #region ShowReportsHistoryCommand Property
        public DelegateCommand ShowReportsHistoryCommand { get; set; }
        #region ShowReportsHistoryCommand Method
        /// <summary>
        /// Gathers every report file in the report folder and the archive root that the selected
        /// member sent to this user for the selected year, interval, template code and revision.
        /// Each file is parsed into a Report, and the list opens in ReplayDeliveredReportWindow. An
        /// unparsable file throws out of the command, since there is no catch here.
        /// </summary>
        private void onShowReportsHistoryCommand(object data)
        {
            Template template = SelectedCommonWrapper.Data as Template;

            var fileNames = ReportHelper.GetReportFileNames(
                new string[] { ConfigHelper.ReportFolder, ConfigHelper.ArcFolderRoot },
                a => a.CodeFrom == SelectedMemberWrapper.Data.Code
                && a.CodeTo == _user.Code
                && a.Year == Year
                && a.Period.Interval.Equals(SelectedInterval)
                && a.Code == template.Code
                && a.Revision == template.Revision, null);

            List<Converter.Data.Report> reports = new List<Converter.Data.Report>();
            foreach (var fileName in fileNames)
               reports.Add(Converter.Data.Report.ParseFromFile(fileName));

            var dlg = new ReplayDeliveredReportWindow();
            dlg.ViewModel = new ReplayDeliveredReportViewModel(dlg, reports);
            dlg.Owner = _owner;
            dlg.ShowDialog();
        }
        #endregion
        #region canShowReportsHistoryCommand Method
        private bool canShowReportsHistoryCommand(object data)
        {
            return SelectedMemberWrapper != null;
        }
        #endregion
        #endregion
        #endregion

        #region Поля и свойства
        /// <summary>
        /// The window this view model drives: it owns the dialogs, has its cursor switched while
        /// workers run, and provides lstMembers for searchMembers.
        /// </summary>
        ReceivedInspectionWindow _owner;

        #region SearchString Property
        string _searchString;

        /// <summary>
        /// Each assignment, even of the same text, re-runs searchMembers and changes which list
        /// rows are selected.
        /// </summary>
        public string SearchString
        {
            get { return _searchString; }
            set
            {
                _searchString = value;
                RaisePropertyChanged("SearchString");

                searchMembers();
            }
        }

        #endregion
        #region CommonWrappers Property
        ObservableCollection<CommonWrapper> _commonWrappers;

        public ObservableCollection<CommonWrapper> CommonWrappers
        {
            get { return _commonWrappers; }
            set
            {
                _commonWrappers = value;
                RaisePropertyChanged("CommonWrappers");
            }
        }
        #endregion

        #region SelectedCommonWrapper Property
        CommonWrapper _selectedCommonWrapper;
        /// <summary>
        /// Re-selecting the same wrapper is ignored; any other value re-runs fillYears and with it
        /// the whole Year, Intervals, SelectedInterval and member-fill cascade.
        /// </summary>
        public CommonWrapper SelectedCommonWrapper
        {
            get { return _selectedCommonWrapper; }
            set
            {
                if (_selectedCommonWrapper == value) return;
                _selectedCommonWrapper = value;
                RaisePropertyChanged("SelectedCommonWrapper");

                fillYears();
            }
        }

        #endregion

        #region _intervals Property
        ObservableCollection<ExcelConvert.Interval> _intervals;
        public ObservableCollection<ExcelConvert.Interval> Intervals
        {
            get { return _intervals; }
            set
            {
                _intervals = value;
                RaisePropertyChanged("Intervals");
            }
        }
        #endregion
        #region SelectedInterval Property
        ExcelConvert.Interval _selectedInterval;
        /// <summary>
        /// There is no equality check, so setting the same interval again still starts a new fill,
        /// unless a fill or scan is already running.
        /// </summary>
        public ExcelConvert.Interval SelectedInterval
        {
            get { return _selectedInterval; }
            set
            {
                _selectedInterval = value;
                RaisePropertyChanged("SelectedInterval");

                ToWordCommand.RaiseCanExecuteChanged();
                fillMembersAsync();
            }
        }
        #endregion

        #region StatusBarText Property
        public string _statusBarText;
        public string StatusBarText
        {
            get { return _statusBarText; }
            set
            {
                _statusBarText = value;
                RaisePropertyChanged("StatusBarText");
            }
        }
        #endregion

        #region Members Property
        ObservableCollection<MemberWrapper> _members;

        /// <summary>
        /// Members is changed only on the UI thread: cleared in fillMembersAsync and added to in
        /// fillMembersWorker_ProgressChanged. The scan worker only reads it.
        /// </summary>
        public ObservableCollection<MemberWrapper> Members
        {
            get { return _members; }
            set
            {
                _members = value;
                RaisePropertyChanged("Members");
            }
        }
        #endregion
        #region MembersView Property
        ListCollectionView _membersView;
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

        #region SelectedMemberWrapper Property
        MemberWrapper _selectedMemberWrapper;

        /// <summary>
        /// The four commands whose CanExecute depends on the selected member are told to re-query
        /// on every change.
        /// </summary>
        public MemberWrapper SelectedMemberWrapper
        {
            get { return _selectedMemberWrapper; }
            set
            {
                _selectedMemberWrapper = value;
                RaisePropertyChanged("SelectedMemberWrapper");

                OpenLastReportCommand.RaiseCanExecuteChanged();
                ShowHistoryCommand.RaiseCanExecuteChanged();
                ShowMemberNoReportCommand.RaiseCanExecuteChanged();
                ShowReportsHistoryCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion

        #region Years Property
        ObservableCollection<int> _years;
        public ObservableCollection<int> Years
        {
            get { return _years; }
            set
            {
                _years = value;
                RaisePropertyChanged("Years");
            }
        }
        #endregion
        #region  Years Property
        int _year;

        /// <summary>
        /// No equality check: each assignment rebuilds Intervals, whose SelectedInterval setter
        /// starts a fill, and then calls fillMembersAsync again, which returns if that fill is
        /// already running. With no interval chosen, both calls rebuild the Undefined list
        /// synchronously.
        /// </summary>
        public int Year
        {
            get { return _year; }
            set
            {
                _year = value;
                RaisePropertyChanged("Year");

                fillIntervals2();

                fillMembersAsync();
            }
        }

        #endregion
        #region _user Property
        /// <summary>
        /// Supplies the code used as the recipient in received-report filters and as the sender of
        /// consolidated reports and tickets, plus the organization name and id.
        /// </summary>
        BaseUser _user;
        #endregion

        #region IsVisibleConsolidate Property
        public bool IsVisibleConsolidate
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region AllMembersCount Property
        private int _allMembersCount;
        public int AllMembersCount
        {
            get { return _allMembersCount; }
            set
            {
                _allMembersCount = value;
                RaisePropertyChanged("AllMembersCount");
            }
        }
        #endregion
        #region NoReportCount Property
        private int _noReportCount;
        public int NoReportCount
        {
            get { return _noReportCount; }
            set
            {
                _noReportCount = value;
                RaisePropertyChanged("NoReportCount");
            }
        }
        #endregion
        #region ReportWithErrorCount Property
        private int _reportWithErrorCount;
        public int ReportWithErrorCount
        {
            get { return _reportWithErrorCount; }
            set
            {
                _reportWithErrorCount = value;
                RaisePropertyChanged("ReportWithErrorCount");
            }
        }
        #endregion
        #region ReportMissingAnyChildrenCount Property
        private int _reportMissingAnyChildrenCount;
        public int ReportMissingAnyChildrenCount
        {
            get { return _reportMissingAnyChildrenCount; }
            set
            {
                _reportMissingAnyChildrenCount = value;
                RaisePropertyChanged("ReportMissingAnyChildrenCount");
            }
        }
        #endregion
        #region NoErrorReportCount Property
        public int _noErrorReportCount;
        public int NoErrorReportCount
        {
            get { return _noErrorReportCount; }
            set
            {
                _noErrorReportCount = value;
                RaisePropertyChanged("NoErrorReportCount");
            }
        }
        #endregion
        #region FileNotFoundCount Property
        private int _fileNotFoundCount;
        public int FileNotFoundCount
        {
            get { return _fileNotFoundCount; }
            set
            {
                _fileNotFoundCount = value;
                RaisePropertyChanged("FileNotFoundCount");
            }
        }
        #endregion
        #region MembersHasReportCount Property
        private int _membersHasReportCount;
        public int MembersHasReportCount
        {
            get { return _membersHasReportCount; }
            set
            {
                _membersHasReportCount = value;
                RaisePropertyChanged("MembersHasReportCount");
            }
        }
        #endregion

        /// <summary>Формирует статистику по процессу мониторинга и выводит ее в лейбл</summary>
        private void showStatistics()
        {
            StatusBarText = "Готово.";

            AllMembersCount = Members.Count;
            NoReportCount = Members.Count(a => a.MonitorStatus == MonitorStatusEnum.NoReport);
            ReportWithErrorCount = Members.Count(a => a.MonitorStatus == MonitorStatusEnum.ReportWithError);
            ReportMissingAnyChildrenCount = Members.Count(a => a.MonitorStatus == MonitorStatusEnum.ReportMissingAnyChildren);
            NoErrorReportCount = Members.Count(a => a.MonitorStatus == MonitorStatusEnum.ReportCompleted);
            FileNotFoundCount = Members.Count(a => a.MonitorStatus == MonitorStatusEnum.FileNotFound);
            // Everything except NoReport counts as having a report, including Undefined,
            // FileNotFound and error states. Example: 10 members, 3 of them NoReport, gives 7.
            MembersHasReportCount = AllMembersCount - NoReportCount;
        }

        /// <summary>Возвращает запросы и ответы на запросы и квитанции по pwd для выбранного отчетного периода</summary>
        /// <param name="templateWrapper">Выбранный шаблон</param>
        /// <param name="member">Организация, с которой был сделан обмен</param>
        /// <param name="isCheckRevision">Признак проверки версии шаблона</param>
        /// <returns></returns>
        private ObservableCollection<BaseItemData> getLocalStorageActivityItems(
            CommonWrapper templateWrapper,
            Distribute.Member member,
            bool isCheckRevision = true)
        {
            Template template = templateWrapper.Data as Template;

            var reports = Storage.Instance.Reports.Receive
                .Where(report => report.Code == template.Code
                    && report.Year == Year
                    && report.Period.Interval.Equals(SelectedInterval)
                    && report.CodeFrom==member.Code
                    && report.CodeTo==_user.Code
                    && (isCheckRevision ? report.Revision == template.Revision : true));

            // The queries are deferred LINQ, so the Any calls below and the foreach loops each
            // enumerate the storage collections again.
            var pwdRequests = Storage.Instance.PwdRequests.Receive
               .Where(req => req.IdTemplate == template.Id
                   && req.Year == Year
                   && req.Interval.Equals(SelectedInterval)
                   && req.CodeFrom==member.Code
                   && req.CodeTo==_user.Code);

            var pwdResponses = Storage.Instance.PwdResponses.Send
               .Where(resp => resp.IdTemplate == template.Id
                   && resp.Year == Year
                   && resp.Interval.Equals(SelectedInterval)
                   && resp.CodeFrom == _user.Code
                   && resp.CodeTo == member.Code);

            // In the Where, the SourceDataType test comes first and && short-circuits, so rep is
            // read only for tickets whose source data type is Report.
            var tFakesPwd = Storage.Instance.Tickets.Send
                .Select(t=>new {t=t, rep=t.SourceData as Converter.Data.Report})
                .Where(a => a.t.SourceDataType == SourceDataTypeEnum.Report
                    && a.t.CodeFrom == _user.Code
                    && a.t.CodeTo ==member.Code
                    && a.rep.Year == Year
                    && (isCheckRevision ? a.rep.Revision == template.Revision : true)
                    && a.rep.Period.Interval.Equals(SelectedInterval)
                    && a.rep.Code == template.Code)
                    .Select(a=>a.t);

            if (pwdRequests.Any()
                || pwdResponses.Any()
                || tFakesPwd.Any()
                || reports.Any())
            {
                ObservableCollection<BaseItemData> localStorageActivityItems = new ObservableCollection<BaseItemData>();

                foreach (var req in pwdRequests)
                    localStorageActivityItems.Add(req.Clone());

                foreach (var resp in pwdResponses)
                    localStorageActivityItems.Add(resp.Clone());

                foreach (var fak in tFakesPwd)
                    localStorageActivityItems.Add(fak.Clone());

                foreach (var report in reports)
                    localStorageActivityItems.Add(report.Clone());

                return localStorageActivityItems;
            }
            return null;
        }

        /// <summary>Процесс мониторинга для текущей администратиной единицы</summary>
        private void fillMembersAsync()
        {
            // Returns during a scan as well as during a fill, because both set this flag.
            if (FillMemberIsExecuting) return;

            if (SelectedCommonWrapper == null)
                return;

            //Список целевых администратиных единиц
            Members.Clear();
            var members = MonitoringInput.Distribute.Member.LoadCollection();
            // The user's own organization is looked up by CurrentUser's code among entries not
            // marked removed; its non-transit children are the members shown.
            var selectedMember = MonitoringInput.Distribute.Member.Find(members, a => a.Code == MonitoringInput.ExternalData.CurrentUser.Instance.Code && !a.IsRemoved).FirstOrDefault();

            var notTransitChilds = Member.GetNotTransitChildren(selectedMember);

            if (SelectedInterval == null)
            {
                foreach (var _m in notTransitChilds)
                {
                    Members.Add(new MemberWrapper(_m.Clone(false)) { MonitorStatus = MonitorStatusEnum.Undefined });
                }
                return;
            }

            _owner.Cursor = Cursors.Wait;
            StatusBarText = "Подготовка списка...";

            BackgroundWorker fillMembersWorker = new BackgroundWorker();
            fillMembersWorker.DoWork += new DoWorkEventHandler(fillMembersWorker_DoWork);
            fillMembersWorker.ProgressChanged += new ProgressChangedEventHandler(fillMembersWorker_ProgressChanged);
            fillMembersWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(fillMembersWorker_RunWorkerCompleted);
            fillMembersWorker.WorkerReportsProgress = true;

            // The flag is raised before the worker starts, so the extra fillMembersAsync calls
            // made by the property cascade return at once.
            FillMemberIsExecuting = true;
            IsEnableSelectData = false;

            fillMembersWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the UI thread. It clears the busy state, detaches the handlers and disposes the
        /// worker, then either reports a failure or starts the new-report scan.
        /// </summary>
        void fillMembersWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            FillMemberIsExecuting = false;
            IsEnableSelectData = true;
            _owner.Cursor = Cursors.Arrow;

            BackgroundWorker fillMembersWorker = sender as BackgroundWorker;
            fillMembersWorker.DoWork -= fillMembersWorker_DoWork;
            fillMembersWorker.ProgressChanged -= fillMembersWorker_ProgressChanged;
            fillMembersWorker.RunWorkerCompleted -= fillMembersWorker_RunWorkerCompleted;
            fillMembersWorker.Dispose();

            // fillMembersWorker_DoWork catches its own exceptions and passes them back as
            // e.Result, so a failure arrives here rather than in e.Error. The scan is skipped in
            // that case, and members reported before the failure stay in the list.
            if (e.Result != null && e.Result is Exception)
            {
                var ex=e.Result as Exception;
                Logger.Instance.Save(ex);
                MessageBoxWindow.Show(_owner, string.Format("Ошибка формированиая списка организаций\r\n{0}\r\n\r\nStackTrace:\r\n{1}",
                    ex.Message, ex.StackTrace), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
                return;            
            }
            // A scan follows every successful fill, and it sets FillMemberIsExecuting again until
            // it completes.
            scanOnNewReportsAsync();
        }

        /// <summary>
        /// BackgroundWorker raises ProgressChanged on the UI thread that started it, which is why
        /// Members may be changed here. A MemberWrapper payload adds a further clone of the
        /// wrapper; a string payload updates the status bar.
        /// </summary>
        void fillMembersWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState is MemberWrapper)
            {
                var member = e.UserState as MemberWrapper;
                Members.Add(member.Clone());
            }
            else if (e.UserState is string)
            {
                StatusBarText = e.UserState as string;
            }
        }

        /// <summary>
        /// Runs on a worker thread and classifies each non-transit, non-removed child organization
        /// from the latest report it sent this user for the selected template code, year and
        /// interval. Each finished wrapper is sent to the UI through ReportProgress. The selection
        /// properties are read from this thread while the busy flag keeps the UI from starting
        /// another fill.
        /// </summary>
        void fillMembersWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            lock (_locker)
            {
                var fillMembersWorker = sender as BackgroundWorker;
                Template selectedTemplate = SelectedCommonWrapper.Data as Template;

                try
                {

                    var members = MonitoringInput.Distribute.Member.LoadCollection();
                    var selectedMember = MonitoringInput.Distribute.Member.Find(members, a => a.Code == MonitoringInput.ExternalData.CurrentUser.Instance.Code && !a.IsRemoved).FirstOrDefault();

                    var notTransitChilds = Member.GetNotTransitChildren(selectedMember);

                    foreach (var member in notTransitChilds)
                    {
                        // The counter is taken from the full loaded collection, not from
                        // notTransitChilds, so its numbers show position and size in that
                        // collection.
                        fillMembersWorker.ReportProgress(0, string.Format("Подготовка списка...({0} из {1})", members.IndexOf(member) + 1, members.Count));
                        if (member.IsTransit || member.IsRemoved)
                            continue;

                        Member mClone = member.Clone(false);
                        // Activity items are gathered without the revision check, so history from
                        // other revisions of the same code shows up too.
                        MemberWrapper memberWrapper = new MemberWrapper(mClone) { MonitorStatus = MonitorStatusEnum.Undefined, LocalStorageActivityItems=getLocalStorageActivityItems(this.SelectedCommonWrapper, member, false) };
                        // No revision filter: reports of any revision with this code count. Sorted
                        // by CreationDate so that Last picks the newest. The query is deferred and
                        // runs again for each Any, Last and ToList call.
                        var reports = Storage.Instance.Reports.Receive
                             .Where(report => member.Code == report.CodeFrom
                                    && report.CodeTo == _user.Code
                                    && report.Code == selectedTemplate.Code
                                    && report.Year == Year
                                    && report.Period.Interval.Equals(SelectedInterval))
                                    .OrderBy(report => report.CreationDate);

                        if (reports.Any())
                        {
                            memberWrapper.LastReport = reports.Last();
                            memberWrapper.ReportCount = reports.ToList().Count;

                            #region Уточнение статуста маршрутника
                            // Rejected, StructuralError, PeriodClosed, EarlyPeriod and
                            // NotExistPeriod are all mapped to ReportWithError and carry the
                            // report's own ErrorDescription. A status that matches no branch
                            // leaves the member Undefined unless the file check below changes it.
                            if (memberWrapper.LastReport.ReportStatus == ReportStatusEnum.Rejected)
                            {
                                memberWrapper.MonitorStatus = MonitorStatusEnum.ReportWithError;
                                memberWrapper.ErrorDescription = memberWrapper.LastReport.ErrorDescription;
                            }
                            else if (memberWrapper.LastReport.ReportStatus == ReportStatusEnum.StructuralError)
                            {
                                memberWrapper.MonitorStatus = MonitorStatusEnum.ReportWithError;
                                memberWrapper.ErrorDescription = memberWrapper.LastReport.ErrorDescription;
                            }
                            else if (memberWrapper.LastReport.ReportStatus == ReportStatusEnum.PeriodClosed)
                            {
                                memberWrapper.MonitorStatus = MonitorStatusEnum.ReportWithError;
                                memberWrapper.ErrorDescription = memberWrapper.LastReport.ErrorDescription; 
                            }
                            else if (memberWrapper.LastReport.ReportStatus == ReportStatusEnum.EarlyPeriod)
                            {
                                memberWrapper.MonitorStatus = MonitorStatusEnum.ReportWithError;
                                memberWrapper.ErrorDescription = memberWrapper.LastReport.ErrorDescription; 
                            }
                            else if (memberWrapper.LastReport.ReportStatus == ReportStatusEnum.NotExistPeriod)
                            {
                                memberWrapper.MonitorStatus = MonitorStatusEnum.ReportWithError;
                                memberWrapper.ErrorDescription = memberWrapper.LastReport.ErrorDescription;
                            }
                            else if (memberWrapper.LastReport.ReportStatus == ReportStatusEnum.Accepted)
                            {
                                // The last report is Accepted, so this is true only when an
                                // earlier report for the same period had another status.
                                if (reports.Any(a => a.ReportStatus != ReportStatusEnum.Accepted))
                                    memberWrapper.ErrorDescription = "Один или нескольких предыдущих отчетов были с ошибками";

                                var filename = ReportHelper.GetLastReportFile(memberWrapper.LastReport, _user);
                                // Accepted but missing file: the member is FileNotFound and the
                                // archive is searched only to add its path to the description. It
                                // is sent at once and the final file check is skipped.
                                if (string.IsNullOrEmpty(filename))
                                {
                                    memberWrapper.MonitorStatus = MonitorStatusEnum.FileNotFound;
                                    memberWrapper.ErrorDescription = "В хранилище зарегистрирована квитанция о поступившем отчете, но файл на диске не найден";

                                    filename = ReportHelper.GetLastReportFile(memberWrapper.LastReport, _user, FolderSourceEnum.Arc);
                                    if (!string.IsNullOrEmpty(filename))
                                        memberWrapper.ErrorDescription = string.Format("{0}\r\nФайл найден в архивном каталоге:\r\n{1}", memberWrapper.ErrorDescription, filename);

                                    fillMembersWorker.ReportProgress(0, memberWrapper.Clone());
                                    continue;
                                }

                                var xml = XElement.Parse(Converter.Utils.ReadFile(filename));
                                var childrenEl = xml.Element("Children");
                                // A report without a Children element is not consolidated and
                                // counts as complete.
                                if (childrenEl == null)
                                {
                                    memberWrapper.MonitorStatus = MonitorStatusEnum.ReportCompleted;
                                }
                                else
                                {
                                    bool tmp = true;
                                    var childEls = childrenEl.Elements("Child");
                                    foreach (var childEl in childEls)
                                    {
                                        // bool.Parse throws on a missing or invalid IsLoad
                                        // attribute, which ends the whole fill through the catch
                                        // below.
                                        var tmp2 = bool.Parse(childEl.Attribute("IsLoad").Value);
                                        if (!tmp2)
                                        {
                                            tmp = tmp2;
                                            memberWrapper.NoReportMembers.Add(new MonitoringInput.DataClasses.MemberArg() { Name = childEl.Attribute("Name").Value, Code = childEl.Attribute("Code").Value });
                                        }
                                    }

                                    // Example: three Child elements with IsLoad true, false and
                                    // true yield one entry in NoReportMembers and
                                    // ReportMissingAnyChildren status.
                                    if (!tmp)
                                        memberWrapper.MonitorStatus = MonitorStatusEnum.ReportMissingAnyChildren;
                                    else
                                        memberWrapper.MonitorStatus = MonitorStatusEnum.ReportCompleted;
                                }
                            }
                            else if (memberWrapper.LastReport.ReportStatus == ReportStatusEnum.InWork)
                            {
                                var filename = ReportHelper.GetLastReportFile(memberWrapper.LastReport, _user);
                                // This NoReport status does not survive: the file check after the
                                // region repeats the same lookup and sets FileNotFound when it
                                // again finds nothing.
                                if (string.IsNullOrEmpty(filename))
                                {
                                    memberWrapper.MonitorStatus = MonitorStatusEnum.NoReport;
                                    memberWrapper.ErrorDescription = "В хранилище зарегистрирована квитанция о поступившем отчете, но файл на диске не найден";
                                }
                                else
                                {
                                    // ValidData returns a non-empty message when the file fails
                                    // validation; that message becomes the error description.
                                    var check = ReportObjLocal.ValidData(filename, null);

                                    if (!string.IsNullOrEmpty(check))
                                    {
                                        memberWrapper.MonitorStatus = MonitorStatusEnum.ReportWithError;
                                        memberWrapper.ErrorDescription = check;
                                    }
                                    else
                                    {
                                        var xml = XElement.Parse(Converter.Utils.ReadFile(filename));
                                        var childrenEl = xml.Element("Children");
                                        if (childrenEl == null)
                                        {
                                            memberWrapper.MonitorStatus = MonitorStatusEnum.ReportCompleted;
                                        }
                                        else
                                        {
                                            bool tmp = true;
                                            var childEls = childrenEl.Elements("Child");
                                            foreach (var childEl in childEls)
                                            {
                                                var tmp2 = bool.Parse(childEl.Attribute("IsLoad").Value);
                                                if (!tmp2)
                                                {
                                                    tmp = tmp2;
                                                    memberWrapper.NoReportMembers.Add(new MonitoringInput.DataClasses.MemberArg() { Name = childEl.Attribute("Name").Value, Code = childEl.Attribute("Code").Value });
                                                }
                                            }

                                            if (!tmp)
                                                memberWrapper.MonitorStatus = MonitorStatusEnum.ReportMissingAnyChildren;
                                            else
                                                memberWrapper.MonitorStatus = MonitorStatusEnum.ReportCompleted;
                                        }
                                    }
                                }
                            }
                            #endregion

                            //Проверка наличия файла на диске - делается всегда, даже для отчетов со статусом 
                            //"отчет в работе" - т.к. файл может отсутствовать, если был запрошен отчет, но пользователь
                            //не открывал маршрутник
                            string fileName2 = ReportHelper.GetLastReportFile(memberWrapper.LastReport, _user);
                            // This check also overrides error statuses set above, replacing their
                            // ErrorDescription with the missing-file text.
                            if (string.IsNullOrEmpty(fileName2))
                            {
                                memberWrapper.MonitorStatus = MonitorStatusEnum.FileNotFound;
                                memberWrapper.ErrorDescription = "В хранилище зарегистрирована квитанция о поступившем отчете, но файл на диске не найден";

                                fileName2 = ReportHelper.GetLastReportFile(memberWrapper.LastReport, _user, FolderSourceEnum.Arc);
                                if (!string.IsNullOrEmpty(fileName2))
                                    memberWrapper.ErrorDescription = string.Format("{0}\r\nФайл найден в архивном каталоге:\r\n{1}", memberWrapper.ErrorDescription, fileName2);
                            
                            }

                            fillMembersWorker.ReportProgress(0, memberWrapper.Clone());
                        }
                        else
                        {
                            // The member has no received report for this period; LastReport stays
                            // unset.
                            memberWrapper.MonitorStatus = MonitorStatusEnum.NoReport;
                            fillMembersWorker.ReportProgress(0, memberWrapper.Clone());
                        }
                    }

                    // A null result tells the completion handler that the loop finished without an
                    // exception.
                    e.Result = null;

                }
                catch (Exception ex)
                {
                    Logger.Instance.Save(ex);
                    // Any exception stops the loop for every remaining member; the completion
                    // handler shows it and skips the scan.
                    e.Result = ex;
                }
            }
        }

        /// <summary>
        /// Сканирование на наличие новых отчетов
        /// </summary>
        private void scanOnNewReportsAsync()
        {
            // A second request while a scan runs is dropped rather than queued.
            if (_isScanOnNewReportsExecuting)
                return;

            _owner.Cursor = Cursors.Wait;
            StatusBarText = "Сканирование на наличие новых отчетов...";
            _isScanOnNewReportsExecuting = true;
            IsEnableSelectData = false;
            // The fill's busy flag is reused so fills and commands stay blocked until the scan
            // completes.
            FillMemberIsExecuting = true;

            // Flags are reset on the UI thread before the worker starts; the worker only reports
            // which members to flag again.
            foreach (var member in Members)
                member.IsExistsNewReports = false;

            var scanNewReportsWorker = new BackgroundWorker();
            scanNewReportsWorker.DoWork += new DoWorkEventHandler(scanNewReportsWorker_DoWork);
            scanNewReportsWorker.ProgressChanged += new ProgressChangedEventHandler(scanNewReportsWorker_ProgressChanged);
            scanNewReportsWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(scanNewReportsWorker_RunWorkerCompleted);
            scanNewReportsWorker.WorkerReportsProgress = true;

            scanNewReportsWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Sentinel result meaning the user has no consolidated report file for this selection.
        /// </summary>
        const string NO_CONSOLIDATE_REPORT = "NoConsolidateReport";

        /// <summary>
        /// Runs on the UI thread. It clears the busy state and disposes the worker, recomputes the
        /// window-level new-report flag and the statistics, and then shows one message chosen by
        /// the outcome. The scan worker does not catch exceptions, so failures arrive in e.Error.
        /// </summary>
        void scanNewReportsWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _isScanOnNewReportsExecuting = false;
            _owner.Cursor = Cursors.Arrow;
            IsEnableSelectData = true;
            FillMemberIsExecuting = false;

            var scanNewReportsWorker = sender as BackgroundWorker;
            scanNewReportsWorker.DoWork -= scanNewReportsWorker_DoWork;
            scanNewReportsWorker.ProgressChanged -= scanNewReportsWorker_ProgressChanged;
            scanNewReportsWorker.RunWorkerCompleted -= scanNewReportsWorker_RunWorkerCompleted;
            scanNewReportsWorker.Dispose();

            IsExistsNewReports = Members.Any(a => a.IsExistsNewReports);
            showStatistics();

            string msg = null;

            if (e.Error != null)
            {
                Logger.Instance.Save(e.Error);
                msg = string.Format("Ошибка сканирования на наличие новых отчетов:\r\n{0}", e.Error.Message);
            }
            else if (e.Result != null)
            {
                // Without a consolidated report, every member with a complete report counts as not
                // yet consolidated, so those members are flagged and the window-level flag is
                // recomputed.
                if  (e.Result is string && (string)e.Result == NO_CONSOLIDATE_REPORT)
                {
                    // Если нет сфорированного консолидированного отчета, то помечать отчеты как (1)новые "Найдены новые отчеты, не вошедшие при фоормировании консолидированного"
                    foreach (var m in Members.Where(a => a.MonitorStatus == MonitorStatusEnum.ReportCompleted))
                        m.IsExistsNewReports = true;

                    msg = "Не найден консолидированный отчет";

                    IsExistsNewReports = Members.Any(a => a.IsExistsNewReports);
                }
            }
            else
            {
                // Reached when the worker left Result null. That includes the case where report
                // files existed but none had a Children element: the worker then returns before
                // checking members, and the message says no new reports were found.
                msg = IsExistsNewReports ? "Найдены новые отчеты, не вошедшие в консолидированный отчет" : "Новые отчеты не найдены";
            }

            if (msg != null)
                MessageBox.Show(msg, "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Asterisk);


        }

        void scanNewReportsWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Members are matched by organization Code, since the worker passes the same wrapper
            // instances it read from Members.
            if (e.UserState is MemberWrapper)
            {
                var wrapper = e.UserState as MemberWrapper;
                if (wrapper == null)
                    return;
                var member = Members.FirstOrDefault(a => a.Data.Code == wrapper.Data.Code);
                if (member == null)
                    return;
                member.IsExistsNewReports = true;
            }
            else if (e.UserState is string)
            {
                StatusBarText = e.UserState as string;
            }
        }

        /// <summary>
        /// Finds the user's latest consolidated report and checks each member against it. Candidate
        /// files are the user's own reports for the template code, revision, interval and year,
        /// addressed to the upper level's code or to an empty code when none is set. Their names
        /// must contain the template full name, revision and current user code joined by '$'; for
        /// full name F1, revision 2 and code 042 that is F1$2$042. Only files with a Children
        /// element count. Missing candidates yield the sentinel result.
        /// </summary>
        void scanNewReportsWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (SelectedCommonWrapper == null)
                return;

            var scanNewReportsWorker = sender as BackgroundWorker;

            Template template = SelectedCommonWrapper.Data as Template;

            //Формируем список файлов отчетов подотчетных единиц поставленных по поиску
            var fileNames = ReportHelper.GetReportFileNames(
                new string[] { ConfigHelper.ReportFolder },
                a => a.Code == template.Code
                && a.CodeFrom == _user.Code
                && a.CodeTo == (UpLevelUser.Instance.GetCode() ?? "")
                && a.Revision == template.Revision
                && a.Period.Interval.Equals(SelectedInterval)
                && a.Year == Year,
                fileName => fileName.Contains(string.Format("{0}${1}${2}", template.FullName, template.Revision, ExternalData.CurrentUser.Instance.Code)));

            if (!fileNames.Any())
            {
                e.Result = NO_CONSOLIDATE_REPORT;
            }
            else
            {
                //Формируем список отчетов на оснвое файлов
                Dictionary<Converter.Data.Report, string> reports = new Dictionary<Converter.Data.Report, string>();
                foreach (var fileName in fileNames)
                {
                    var tmp = XElement.Parse(Converter.Utils.ReadFile(fileName));
                    // Each file is read twice: once as XML to test for Children, and once by
                    // Report.ParseFromFile for the dictionary key.
                    if (tmp.Element("Children") != null)
                        reports.Add(Converter.Data.Report.ParseFromFile(fileName), fileName);
                }

                if (!reports.Any())
                    return;

                //Определяем последний консолидированный отчет
                var item = reports.OrderBy(a => a.Key.SendDate).LastOrDefault();
                var lastReportFileName = item.Value;
                var lastReportXml = XElement.Parse(Converter.Utils.ReadFile(lastReportFileName));
                var childrenEl = lastReportXml.Element("Children");


                foreach (var memberWrapper in Members)
                {
                    // Members is read from this worker thread; the busy flag set before the scan
                    // keeps the UI from clearing or filling it meanwhile.
                    scanNewReportsWorker.ReportProgress(0, string.Format("Сканирование на наличие новых отчетов...({0} из {1})", Members.IndexOf(memberWrapper) + 1, Members.Count));

                    Member member = memberWrapper.Data;

                    if (member.IsTransit || member.IsRemoved)
                        continue;

                    // The member's own reports to this user for the same template, revision,
                    // interval and year, with file names containing that member's code in the same
                    // '$' pattern.
                    var reports2 = ReportHelper.GetReportFileNames(
                        new string[] { ConfigHelper.ReportFolder },
                        a => a.Code == template.Code
                        && a.CodeFrom == member.Code
                        && a.CodeTo == _user.Code
                        && a.Revision == template.Revision
                        && a.Period.Interval.Equals(SelectedInterval)
                        && a.Year == Year,
                        fileName => fileName.Contains(string.Format("{0}${1}${2}", template.FullName, template.Revision, memberWrapper.Data.Code)));

                    Dictionary<Converter.Data.Report, string> reports2_ = new Dictionary<Converter.Data.Report, string>();
                    foreach (var fileName in reports2)
                        reports2_.Add(Converter.Data.Report.ParseFromFile(fileName), fileName);

                    // A member that sent nothing is not flagged.
                    if (!reports2_.Any())
                    {
                        continue;
                    }
                    var item2 = reports2_.OrderBy(a => a.Key.SendDate).LastOrDefault();
                    Converter.Data.Report report2 = item2.Key;
                    // Picks the Child entries loaded into the consolidated report whose
                    // SendingData/Sender Code is this member. The chained Element calls and
                    // bool.Parse throw on missing nodes, and that failure ends the scan through
                    // e.Error.
                    var childEls = childrenEl.Elements("Child")
                        .Select(child => new { child = child, isLoad = bool.Parse(child.Attribute("IsLoad").Value) })
                        .Where(a => a.isLoad && member.Code == a.child.Element("SendingData").Element("Sender").Attribute("Code").Value)
                        .Select(a => a.child);

                    // The member has a report but none of its reports was loaded into the
                    // consolidated one, so it is flagged as new.
                    if (!childEls.Any())
                    {
                        scanNewReportsWorker.ReportProgress(0, memberWrapper);
                        continue;
                    }

                    var childEl = childEls.FirstOrDefault();
                    Guid gId = new Guid(childEl.Element("Models").Attribute("GUID").Value);
                    DateTime uploadDate = DateTime.Now;

                    // The consolidated report loaded a different report than the member's newest
                    // one, so the member is flagged.
                    if (gId != report2.Id)
                    {
                        scanNewReportsWorker.ReportProgress(0, memberWrapper);
                    }
                    else
                    {
                        // Same report id: the member is flagged only if the recorded UploadDate is
                        // earlier than the report's SendDate. No UploadDate attribute means no
                        // flag. DateTime.Parse reads the value with the current culture.
                        if (childEl.Element("Models").Attribute("UploadDate") != null)
                        {
                            uploadDate = DateTime.Parse(childEl.Element("Models").Attribute("UploadDate").Value);
                            if (uploadDate < report2.SendDate)
                                scanNewReportsWorker.ReportProgress(0, memberWrapper);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Stores template code, year and interval as a single InspectionStartSettings element
        /// under Storage.Instance.Service, replacing any earlier one, and saves the storage. A null
        /// interval saves nothing, so the previous settings stay. The Service root is created if it
        /// is missing.
        /// </summary>
        public static void SaveInspectionValues(CommonWrapper templateWrapper,
            int year, ExcelConvert.Interval interval)
        {
            lock (__locker)
            {
                if (interval == null)
                    return;

                XElement xel = new XElement(INSPECTION_START_SETTINGS_NAME);
                xel.Add(new XAttribute("TemplateCode", (templateWrapper.Data as Template).Code));
                xel.Add(new XAttribute("Year", year));
                xel.Add(interval.ToXElement());

                if (LocalStorage.Storage.Instance.Service == null)
                    LocalStorage.Storage.Instance.Service = new XElement("Service");

                if (LocalStorage.Storage.Instance.Service.Element(INSPECTION_START_SETTINGS_NAME) == null)
                {
                    LocalStorage.Storage.Instance.Service.Add(xel);
                }
                else
                {
                    // The old element is removed before the new one is added, so at most one
                    // settings element exists and Element always finds the current one.
                    XElement toRemove = LocalStorage.Storage.Instance.Service.Element(INSPECTION_START_SETTINGS_NAME);
                    toRemove.Remove();
                    LocalStorage.Storage.Instance.Service.Add(xel);
                }

                LocalStorage.Storage.Instance.Save();
            }
        }

        /// <summary>
        /// Element name shared by SaveInspectionValues and ReadInspectionValues.
        /// </summary>
        public const string INSPECTION_START_SETTINGS_NAME = "InspectionStartSettings";

        /// <summary>
        /// Reads back what SaveInspectionValues stored. All outputs default to null, 0 and null
        /// when the Service root or the settings element is missing. The interval stays null when
        /// the element has no Interval child.
        /// </summary>
        public static void ReadInspectionValues(
            out string templateCode,
            out int year,
            out ExcelConvert.Interval interval)
        {
            lock (__locker)
            {
                templateCode = null;
                year = 0;
                interval = null;

                if (LocalStorage.Storage.Instance.Service == null)
                    return;

                var findEl = LocalStorage.Storage.Instance.Service.Element(INSPECTION_START_SETTINGS_NAME);

                if (findEl == null)
                    return;

                templateCode = findEl.Attribute("TemplateCode").Value;
                // int.Parse throws if the stored Year attribute is not an integer.
                year = int.Parse(findEl.Attribute("Year").Value);

                XElement intervalEl = findEl.Element("Interval");
                if (intervalEl != null)
                    interval = ExcelConvert.Interval.Parse(intervalEl);
            }
        }

        /// <summary>
        /// Toggles the view's sort. With exactly one sort on the same property, its direction
        /// flips; in every other case, including zero or several sorts, the view is reset to
        /// ascending on propertyName. Example: two calls with Data.Name on a fresh view give
        /// ascending, then descending.
        /// </summary>
        public void AddSortDescription(string propertyName)
        {
            if (MembersView.SortDescriptions.Count != 1)
            {
                // Clear the existing sort order
                MembersView.SortDescriptions.Clear();

                // Set the new sort order
                MembersView.SortDescriptions.Add(new SortDescription(propertyName, ListSortDirection.Ascending));
            }
            else
            {
                // Get previous sort
                SortDescription currentSortDescription = MembersView.SortDescriptions[0];

                // If previous search is by the same property toggle the sort direction
                // otherwise clear all sorting and add new one with propertyName
                if (currentSortDescription.PropertyName == propertyName)
                {
                    ListSortDirection newListSortDirection = currentSortDescription.Direction ==
                        ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;

                    // Clear the existing sort order
                    MembersView.SortDescriptions.Clear();

                    // Set the new sort order
                    MembersView.SortDescriptions.Add(new SortDescription(propertyName, newListSortDirection));
                }
                else
                {
                    // Clear the existing sort order
                    MembersView.SortDescriptions.Clear();

                    // Set the new sort order
                    MembersView.SortDescriptions.Add(new SortDescription(propertyName, ListSortDirection.Ascending));
                }
            }
        }

        /// <summary>
        /// Selects the list rows whose organization name contains SearchString, ignoring case
        /// through ToLower with the current culture, and scrolls to the first match in
        /// lstMembers.Items order. All realized rows are deselected first, and an empty search
        /// stops there. ContainerFromItem returns null for rows whose container has not been
        /// generated, such as virtualized rows off-screen, so those rows are neither deselected nor
        /// selected.
        /// </summary>
        private void searchMembers()
        {
            foreach (object item in _owner.lstMembers.Items)
            {
                var container = _owner.lstMembers.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                if (container != null)
                    container.IsSelected = false;
            }

            if (string.IsNullOrEmpty(SearchString))
                return;

            MemberWrapper tmp=null;
            foreach (object item in _owner.lstMembers.Items)
            {
                if ((item as MemberWrapper).Data.Name.ToLower().Contains(SearchString.ToLower()))
                {
                    var container = _owner.lstMembers.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                    if (container != null)
                        container.IsSelected = true;

                    if (tmp == null)
                        tmp = item as MemberWrapper;
                }
            }

            // The first match is scrolled into view even if its row had no container and so could
            // not be marked selected.
            if (tmp != null)
                _owner.lstMembers.ScrollIntoView(tmp);
        }
    }
}
