/*
 * Scans a root folder for files with the given extensions, parses each into a CommonWrapper,
 * filters them by document type, user level flags and sender, and shows them in a sorted,
 * column-filterable view for a file-open dialog. The constructor builds Wrappers and its
 * ListCollectionView, creates the commands, then calls loadFilesAsync, whose BackgroundWorker
 * streams each chosen wrapper back through progress events and re-enables the window on
 * completion. Toggling IsShowAll or IsShowByCurrentUser reloads; _isloadFilesExecuting drops a
 * load requested while one runs. OpenCommand fills Result and closes the owner, CancelCommand sets
 * Result to null. GetReports repeats the scan synchronously and returns the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Shared.Base;
using MonitoringInput.Wrappers;
using Shared.Command;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using Monitoring.Common.Controls.ListViewColumn;
using Converter;
using Converter.Data;
using MonitoringInput.ExternalData;
using MonitoringInput.Distribute;

namespace MonitoringInput.Dialogs
{
    /// <summary>
    /// ViewModel для OpenFileWindow
    /// </summary>
    public class OpenFileViewModel : BasePropertyChanged
    {
        /// <summary>
        /// Окно, в котором указывается открытие файла
        /// </summary>
        private OpenFileWindow _owner;

        /// <summary>
        /// Расширения файлов шаблонов
        /// </summary>
        private IEnumerable<string> _extensions;

        /// <summary>
        /// Корневая директория поиска файлов
        /// </summary>
        private string _rootFolder;

        /// <summary>
        /// Глубина поиска файлов
        /// </summary>
        private SearchOption _searchOption;

        /// <summary>
        /// Файлы, выбранные для отображения
        /// </summary>
        private IEnumerable<FileSelectionData> _fileNamesToSelect;

        /// <summary>
        /// Параметры выбора файлов в контроле представления файлов в дереве
        /// </summary>
        private SelectionMode _selectionMode;

        /// <summary>
        /// Параметры выбора файлов в контроле представления файлов в дереве
        /// </summary>
        public SelectionMode SelectionMode
        {
            get { return _selectionMode; }
            set
            {
                _selectionMode = value;
                RaisePropertyChanged("SelectionMode");
            }
        }

        /// <summary>
        /// Вид представления файлов
        /// </summary>
        private OpenFileViewTypeEnum _openFileViewType;

        /// <summary>
        /// Вид представления файлов
        /// </summary>
        public OpenFileViewTypeEnum OpenFileViewType
        {
            get { return _openFileViewType; }
            set
            {
                _openFileViewType = value;
                // Both visibility properties are computed from OpenFileViewType and have no
                // setters, so they are announced here; without this, bound panels would keep their
                // old visibility.
                RaisePropertyChanged("OpenFileViewType", "IsTemplateViewVisible", "IsReportViewVisible");
            }
        }

        /// <summary>
        /// True only for the template view; it has no setter of its own and is announced by the
        /// OpenFileViewType setter.
        /// </summary>
        public bool IsTemplateViewVisible
        {
            get { return OpenFileViewType == OpenFileViewTypeEnum.Template; }
        }

        /// <summary>
        /// Besides the binding, worker_DoWork reads this to choose between grouping reports and
        /// passing templates through unchanged, so the view type must be set before a load starts.
        /// </summary>
        public bool IsReportViewVisible
        {
            get { return OpenFileViewType == OpenFileViewTypeEnum.Report; }
        }

        /// <summary>
        /// Заголовок окна
        /// </summary>
        private string _windowTitle;

        /// <summary>
        /// Заголовок окна
        /// </summary>
        public string WindowTitle
        {
            get { return _windowTitle; }
            set
            {
                _windowTitle = value;
                RaisePropertyChanged("WindowTitle");
            }
        }

        /// <summary>
        /// Текст для статусной строки выделенного шаблона
        /// </summary>
        private string _statusBarText;

        /// <summary>
        /// Текст для статусной строки выделенного шаблона
        /// </summary>
        public string StatusBarText
        {
            get { return _statusBarText; }
            set
            {
                _statusBarText = value;
                RaisePropertyChanged("StatusBarText");
            }
        }

        /// <summary>
        /// Признак, показывать все файлы или файлы, отправленные текущим пользователем
        /// </summary>
        private bool _isShowAll = true;

        /// <summary>
        /// Признак, показывать все файлы
        /// </summary>
        public bool IsShowAll
        {
            get { return _isShowAll; }
            set
            {
                // The equality check ends the mutual update with IsShowByCurrentUser: each setter
                // flips the other, and the call coming back finds its value already set.
                if (_isShowAll == value) return;

                _isShowAll = value;
                RaisePropertyChanged("IsShowAll");

                // Trace for setting IsShowAll to false: IsShowByCurrentUser becomes true, its
                // setter sets IsShowAll to false again, which returns at the guard, and then
                // starts a load; the loadFilesAsync call below then returns because that load is
                // already running.
                IsShowByCurrentUser = !IsShowAll;

                loadFilesAsync();
            }
        }

        /// <summary>
        /// Признак, показывать файлы, отправленные текущим пользователем
        /// </summary>
        private bool _isShowByCurrentUser = false;

        /// <summary>
        /// Kept as the complement of IsShowAll by the two setters; worker_DoWork reads it to prefer
        /// files whose path contains the user's code and to keep only wrappers sent by the user's
        /// organization.
        /// </summary>
        public bool IsShowByCurrentUser
        {
            get { return _isShowByCurrentUser; }
            set
            {
                if (_isShowByCurrentUser == value) return;

                _isShowByCurrentUser = value;
                RaisePropertyChanged("IsShowByCurrentUser");

                IsShowAll = !IsShowByCurrentUser;

                loadFilesAsync();
            }
        }

        /// <summary>
        /// Работать с правами текущего пользователя
        /// </summary>
        private bool _isRunByCurrentUser = true;

        /// <summary>
        /// Работать с правами текущего пользователя
        /// </summary>
        public bool IsRunByCurrentUser
        {
            get { return _isRunByCurrentUser; }
            set 
            {
                // Same complementary pair as the show flags but without a reload; onOpenCommand
                // reads IsRunByOtherUser to require SelectedMember and to take the user from it.
                if (_isRunByCurrentUser == value) return;

                _isRunByCurrentUser = value;
                RaisePropertyChanged("IsRunByCurrentUser");

                IsRunByOtherUser = !IsRunByCurrentUser;
            }
        }

        /// <summary>
        /// Работать с правами другого пользователя
        /// </summary>
        private bool _isRunByOtherUser = false;

        /// <summary>
        /// Работать с правами другого пользователя
        /// </summary>
        public bool IsRunByOtherUser
        {
            get { return _isRunByOtherUser; }
            set
            {
                if (_isRunByOtherUser == value) return;

                _isRunByOtherUser = value;
                RaisePropertyChanged("IsRunByOtherUser");

                IsRunByCurrentUser = !IsRunByOtherUser;
            }
        }

        /// <summary>
        /// Признак, могуть ли выбирать пользователя под которым работать
        /// </summary>
        public bool IsVisibleRunAsOptions
        {
            // Down-level users have no subordinate member to act for.
            get { return CurrentUser.Instance.AppLevel != MonitoringInput.AppLevelEnum.Down; }
        }

        /// <summary>
        /// Builds a new List from the current user's children on every read, so each binding
        /// refresh gets its own list instance.
        /// </summary>
        public List<Member> Members
        {
            get { return CurrentUser.Instance.ChildrenListWithUnderTransit.ToList(); }
        }

        /// <summary>
        /// Пользователь, под которым работать, его филиал в журнале
        /// </summary>
        private Member _selectedMember;

        /// <summary>
        /// Пользователь, под которым работать, его филиал в журнале
        /// </summary>
        public Member SelectedMember
        {
            get { return _selectedMember; }
            set
            {
                _selectedMember = value;
                RaisePropertyChanged("SelectedMember");
            }
        }

        /// <summary>
        /// Проверенные файлы в дереве файлов
        /// </summary>
        public OpenFileData Result { get; private set; }

        /// <summary>
        /// Обертки файлов
        /// </summary>
        private ObservableCollection<CommonWrapper> _wrappers;

        /// <summary>
        /// Обертки файлов
        /// </summary>
        public ObservableCollection<CommonWrapper> Wrappers
        {
            get { return _wrappers; }
            set
            {
                _wrappers = value;
                RaisePropertyChanged("Wrappers");
            }
        }

        /// <summary>
        /// Выделенный файл
        /// </summary>
        private CommonWrapper _selectedCommonWrapper;

        /// <summary>
        /// Выделенный файл
        /// </summary>
        public CommonWrapper SelectedCommonWrapper
        {
            get { return _selectedCommonWrapper; }

            set
            {
                _selectedCommonWrapper = value;
                RaisePropertyChanged("SelectedCommonWrapper");
                // The selection decides canOpenCommand, so the Open button must re-query as soon
                // as it changes.
                OpenCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Обертки файлов
        /// </summary>
        private ListCollectionView _wrappersView;

        /// <summary>
        /// Обертки файлов
        /// </summary>
        public ListCollectionView WrappersView
        {
            get { return _wrappersView; }
            set
            {
                _wrappersView = value;
                RaisePropertyChanged("WrappersView");
            }
        }

        /// <summary>
        /// Признак заблокированности кнопок окна
        /// </summary>
        private bool _isEnable;

        /// <summary>
        /// Признак заблокированности кнопок окна
        /// </summary>
        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                _isEnable = value;
                RaisePropertyChanged("IsEnable");

                // Both command predicates depend on IsEnable; loadFilesAsync sets it to false and
                // the completion handler back to true, disabling Open and Cancel for the length of
                // a scan.
                OpenCommand.RaiseCanExecuteChanged();
                CancelCommand.RaiseCanExecuteChanged();
            }
        }

        private double _checkColumnWidth = 0;
        /// <summary>
        /// Ширина колонки с чек боксами
        /// </summary>
        public double CheckColumnWidth
        {
            get { return _checkColumnWidth; }
            set
            {
                _checkColumnWidth = value;
                RaisePropertyChanged("CheckColumnWidth");
            }
        }

        private bool _isCheckColumnVisible;
        /// <summary>
        /// Видимоть колонки с флагами
        /// </summary>
        public bool IsCheckColumnVisible
        {
            get { return _isCheckColumnVisible; }
            set
            {
                _isCheckColumnVisible = value;
                RaisePropertyChanged("IsCheckColumnVisible");
            }
        }

        #region Commands

        /// <summary>
        /// Команда по открытию шаблона
        /// </summary>
        public DelegateCommand OpenCommand { get; set; }

        /// <summary>
        /// Открыть файл
        /// </summary>
        /// <param name="data"></param>
        private void onOpenCommand(object data)
        {
            // Running as another user needs a chosen member; without one the command does nothing
            // and the window stays open.
            if (IsRunByOtherUser && SelectedMember == null) return;

            Result = new OpenFileData() 
            { 
                IsCurrentUserSelected = IsRunByCurrentUser, 
                Wrapper = SelectedCommonWrapper, 
                SelectedUser = CurrentUser.Instance
            };

            // Enumerating WrappersView rather than Wrappers passes on only the rows that pass the
            // column filters, in the current sort order, each as a clone. With an empty list
            // Result.Wrappers is left unset.
            if (Wrappers.Count > 0)
            {
                Result.Wrappers = new List<CommonWrapper>();
                foreach (var item in WrappersView)
                    Result.Wrappers.Add((item as CommonWrapper).Clone());
            }

            // SelectedUser starts as the current user and is replaced only here, after the guard
            // above has ensured SelectedMember is not null.
            if (IsRunByOtherUser)
                Result.SelectedUser = SelectedMember.GetUser();

            // Result holds the choice once the window has closed.
            _owner.Close();
        }

        /// <summary>
        /// Можно ли открыть файл
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool canOpenCommand(object data)
        {
            // Needs a selected file and no scan in progress.
            return SelectedCommonWrapper != null && IsEnable;
        }


        /// <summary>
        /// Команда по закрытию на шаблона
        /// </summary>
        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// Закрыть окно
        /// </summary>
        /// <param name="data"></param>
        private void onCancelCommand(object data)
        {
            // A null Result marks the dialog as cancelled and clears any earlier value.
            Result = null;
            _owner.Close();
        }

        /// <summary>
        /// Можно ли закрыть окно
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool canCancelCommand(object data)
        {
            // Cancel is blocked only while a scan runs.
            return IsEnable;
        }
        #endregion Commands

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="rootFolder"></param>
        /// <param name="extensions"></param>
        /// <param name="searchOption"></param>
        /// <param name="windowTitle"></param>
        /// <param name="openFileViewType"></param>
        /// <param name="isShowByCurrentUser"></param>
        /// <param name="selectionMode"></param>
        /// <param name="fileNamesToSelect"></param>
        public OpenFileViewModel(OpenFileWindow owner, string rootFolder, IEnumerable<string> extensions,
            SearchOption searchOption, string windowTitle, OpenFileViewTypeEnum openFileViewType, 
            bool isShowByCurrentUser = false, SelectionMode selectionMode = SelectionMode.Single,
            IEnumerable<FileSelectionData> fileNamesToSelect = null)
        {
            _owner = owner;

            _extensions = extensions;
            _rootFolder = rootFolder;
            _searchOption = searchOption;
            OpenFileViewType = openFileViewType;
            WindowTitle = windowTitle;
            SelectionMode = selectionMode;

            _fileNamesToSelect = fileNamesToSelect;
            // The check column is shown in selection mode and wherever several files can be
            // chosen, with a width of 40. Otherwise it keeps width 0.
            IsCheckColumnVisible = _fileNamesToSelect != null || selectionMode == SelectionMode.Extended;
            if (IsCheckColumnVisible)
                CheckColumnWidth = 40;


            Wrappers = new ObservableCollection<CommonWrapper>();
            // The default view is shared by bindings to Wrappers; its sort by Data.FullName places
            // each wrapper added from progress events in name order as it arrives.
            WrappersView = CollectionViewSource.GetDefaultView(Wrappers) as ListCollectionView;
            WrappersView.SortDescriptions.Add(new SortDescription("Data.FullName", ListSortDirection.Ascending));

            // The commands must exist before loadFilesAsync, because setting IsEnable there calls
            // RaiseCanExecuteChanged on both of them.
            OpenCommand = new DelegateCommand(onOpenCommand, canOpenCommand);
            CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);

            // The first load starts with the flags at their defaults, showing all files. The
            // assignment below starts no second load while this one runs, since loadFilesAsync
            // returns early, and the running worker reads IsShowByCurrentUser and IsShowAll only
            // when it reaches its filtering step.
            loadFilesAsync();

            IsShowByCurrentUser = isShowByCurrentUser;
        }

        /// <summary>
        /// Блокировка загрузки файлов, выполняемой для заполнения IsShowByCurrentUser 
        /// и последующей загрузки файлов с учетом выбранного IsShowByCurrentUser
        /// </summary>
        private bool _isloadFilesExecuting = false;

        /// <summary>
        /// Объект для блокировки
        /// </summary>
        private object _locker = new object();

        /// <summary>
        /// Асинхронная загрузка файлов
        /// </summary>
        private void loadFilesAsync()
        {
            // Drops a request while a scan runs; the flag is cleared only in
            // worker_RunWorkerCompleted.
            if (_isloadFilesExecuting) return;

            // Clearing Wrappers and the column filters here means the list is rebuilt from scratch
            // by the new worker's progress events.
            IsEnable = false;
            Wrappers.Clear();
            _owner.Cursor = System.Windows.Input.Cursors.Wait;

            clearColumnFilters();

            // A new worker is made for each load; its handlers are removed and it is disposed in
            // worker_RunWorkerCompleted. WorkerReportsProgress must be true, or ReportProgress in
            // worker_DoWork would throw.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.WorkerReportsProgress = true;
            // Set before RunWorkerAsync so that any reload requested from here on, including the
            // nested setter calls, returns early.
            _isloadFilesExecuting = true;
            worker.RunWorkerAsync();
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the thread that started the worker, so the UI state can be restored
            // directly.
            IsEnable = true;
            _isloadFilesExecuting = false;
            _owner.Cursor = System.Windows.Input.Cursors.Arrow;

            // Unhooking the three handlers and disposing ends this worker's use; the next load
            // creates a fresh one.
            BackgroundWorker worker = (sender as BackgroundWorker);
            worker.DoWork -= new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged -= new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.Dispose();

            // Есть файлы, которые открываются с ошибкой.
            if (e.Result != null && e.Result is List<string>)
            {
                // worker_DoWork places a list in Result only when it has entries; for paths a and
                // b the joined text reads a; and then b on the next line, the last path without a
                // semicolon.
                var brokenFiles = e.Result as List<string>;
                if (brokenFiles != null && brokenFiles.Count > 0)
                {
                    var filesWithErrors = string.Join(";\r\n", brokenFiles.ToArray());
                    MessageBox.Show(string.Format("В каталоге \r\n\"{0}\"\r\n присутствуют файлы, " +
                        "которые открываются с ошибкой:\r\n\r\n{1}", _rootFolder, filesWithErrors),
                        "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            // При чтении файлов возникла исключительная ситуация
            else if (e.Result != null && e.Result is Exception)
            {
                // An Exception result comes from the outer catch in worker_DoWork, meaning the
                // scan stopped; it is logged and shown.
                var ex = e.Result as Exception;
                Logger.Instance.Save(ex);
                MessageBox.Show(string.Format("Ошибка чтения файлов: {0}", ex.Message),
                    "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the thread that started the worker, so Wrappers is changed on that thread; a
            // clone is stored, not the instance built in worker_DoWork.
            var wrapper = e.UserState as CommonWrapper;
            if (wrapper != null)
                Wrappers.Add(wrapper.Clone());
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Holds _locker for the whole scan, so two scans of this instance never run at the
            // same time. Everything below sits in one try, so a failure ends up in e.Result
            // instead of escaping.
            lock (_locker)
            {
                try
                {
                    BackgroundWorker worker = sender as BackgroundWorker;
                    List<string> brokenFiles = new List<string>();

                    // Извлекаем все файлы из дерева файлов
                    string[] files = Directory.GetFiles(_rootFolder, "*", _searchOption);

                    // Извлекаем из дерева файлов только файлы с нужными расширениями
                    IEnumerable<string> filterFiles = null;

                    // With IsShowByCurrentUser, files whose full path contains the current user's
                    // Code are preferred; the test is a plain substring match on the path.
                    if (IsShowByCurrentUser)
                    {
                        // The join keeps a file when Path.GetExtension, which includes the dot,
                        // equals an entry of _extensions exactly, case included: with .xml listed,
                        // a.xml matches and a.XML does not. An extension listed twice yields the
                        // file twice.
                        filterFiles = from file in files
                                      join ext in _extensions on Path.GetExtension(file) equals ext
                                      select new { file, ext } into a
                                      where a.file.Contains(string.Format(@"{0}", CurrentUser.Instance.Code))
                                      select a.file;

                        // If no path contains the code, this falls back to every file with a
                        // matching extension, so the code filter narrows the list only when it
                        // matches something. Any() runs the query.
                        if (filterFiles == null || (filterFiles != null && !filterFiles.Any()))
                        {
                            filterFiles = from file in files
                                          join ext in _extensions on Path.GetExtension(file) equals ext
                                          select file;
                        }
                    }
                    else
                    {
                        // Without the user preference every file with a matching extension is
                        // parsed.
                        filterFiles = from file in files
                                      join ext in _extensions on Path.GetExtension(file) equals ext
                                      select file;
                    }


                    List<CommonWrapper> wrappers = new List<CommonWrapper>();
                    // Each file is parsed on its own; a failure is logged, its path is added to
                    // brokenFiles, and the loop goes on.
                    foreach (string fileName in filterFiles)
                    {
                        try
                        {
                            var wrapper = CommonWrapper.ParseFromFile(fileName);

                            // When file names to select are given, only the listed files are
                            // shown, matched by the exact full path as Directory.GetFiles returns
                            // it. Each gets the listed IsSelected and is reported at once,
                            // bypassing the type, level and sender filters and the report grouping
                            // below.
                            if (_fileNamesToSelect != null)
                            {
                                // В режиме отображения файлов в соответствии с полученными данными выбрать файлы
                                var file = _fileNamesToSelect.FirstOrDefault(a => a.FileName == fileName);
                                if (file != null)
                                {
                                    wrapper.IsSelected = file.IsSelected;
                                    worker.ReportProgress(0, wrapper);
                                }
                            }
                            else
                            {
                                // В режиме открытия файлов выбрать любой файл
                                if (wrapper.DocType != DocTypeEnum.Template && wrapper.DocType != DocTypeEnum.Report)
                                    continue;

                                // Оборонке мы отображаем файлы только администраторов и своего филиала
                                if (CurrentUser.Instance.AppLevel != AppLevelEnum.Top)
                                {
                                    // Below the Top level, a report or template is kept only when
                                    // both its IsFGO and IsSubjectRF flags equal the current
                                    // user's; Top-level users skip this check.
                                    bool showIt = false;
                                    if (wrapper.DocType == DocTypeEnum.Report)
                                    {
                                        var report = wrapper.Data as Report;
                                        showIt = CurrentUser.Instance.IsFGO == report.IsFGO &&
                                            CurrentUser.Instance.IsSubjectRF == report.IsSubjectRF;
                                    }
                                    else
                                    {
                                        var template = wrapper.Data as Template;
                                        showIt = CurrentUser.Instance.IsFGO == template.IsFGO &&
                                            CurrentUser.Instance.IsSubjectRF == template.IsSubjectRF;
                                    }

                                    if (!showIt) continue;
                                }

                                // In open mode wrappers are collected rather than reported, so
                                // that reports can be grouped first. With IsShowByCurrentUser only
                                // wrappers whose IdFrom equals the user's IdOrganization are kept.
                                if (IsShowAll)
                                {
                                    wrappers.Add(wrapper);
                                }
                                else if (IsShowByCurrentUser)
                                {
                                    if (wrapper.Data.IdFrom == CurrentUser.Instance.IdOrganization)
                                        wrappers.Add(wrapper);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            brokenFiles.Add(fileName);
                            Logger.Instance.Save(ex);
                        }
                    }

                    // Если необходимо показать отчеты
                    if (IsReportViewVisible)
                    {
                        // Reports are grouped by sender code, year, accounting period name and
                        // report code; each group stands for one report, and one file per group is
                        // shown.
                        var wrapperGroups = from a in wrappers.Select(wrapper => new { wrapper, report = wrapper.Data as Report })
                                            group new { a.wrapper.FullFileName } by new
                                            {
                                                codeFrom = a.report.CodeFrom,
                                                year = a.report.Year,
                                                accPeriod = a.report.Period.Interval.Name,
                                                code = a.report.Code
                                            } into wrapperGroup
                                            select wrapperGroup;

                        foreach (var wrapperGroup in wrapperGroups)
                        {
                            var wrapperList = new List<CommonWrapper>();

                            // Group members are parsed again from their file names; this second
                            // parse is outside the per-file try, so a failure here ends the whole
                            // scan and its exception becomes e.Result.
                            foreach (var wr in wrapperGroup)
                                wrapperList.Add(CommonWrapper.ParseFromFile(wr.FullFileName));

                            // A group with a single file is shown as it is.
                            if (wrapperList.Count == 1)
                            {
                                worker.ReportProgress(0, wrapperList[0]);
                                continue;
                            }

                            // An unsent copy, with SendDate equal to DateTime.MinValue, wins over
                            // sent ones: for sent copies at T1 and T2 plus one unsent copy, the
                            // first unsent copy in group order is shown.
                            if (wrapperList.Any(a => (a.Data as Report).SendDate == DateTime.MinValue))
                            {
                                if (wrapperList.Any(a => (a.Data as Report).SendDate != DateTime.MinValue))
                                {
                                    var tempWrapper = wrapperList.
                                        FirstOrDefault(a => (a.Data as Report).SendDate == DateTime.MinValue);
                                    worker.ReportProgress(0, tempWrapper);
                                }
                                else
                                {
                                    // All copies are unsent, so every SendDate is equal; OrderBy
                                    // is stable, so LastOrDefault gives the last file of the group
                                    // in scan order.
                                    var tempWrapper = wrapperList.OrderBy(a => (a.Data as Report).SendDate).LastOrDefault();
                                    worker.ReportProgress(0, tempWrapper);
                                }
                            }
                            else
                            {
                                // All copies are sent: the latest SendDate is shown, so for T1
                                // earlier than T2 that is the T2 copy; among equal latest dates
                                // the last in scan order wins.
                                var tempWrapper = wrapperList.OrderBy(a => (a.Data as Report).SendDate).LastOrDefault();
                                worker.ReportProgress(0, tempWrapper);
                            }
                        }
                    }
                    // Если шаблоны
                    else
                    {
                        // Templates are reported in scan order without grouping; the view's sort
                        // then orders them.
                        foreach (var wrapper in wrappers)
                        {
                            worker.ReportProgress(0, wrapper);
                        }
                    }

                    e.Result = brokenFiles;

                    // brokenFiles goes back only when it has entries; null tells
                    // worker_RunWorkerCompleted there is nothing to show.
                    if (brokenFiles.Count > 0)
                    {
                        e.Result = brokenFiles;
                    }
                    else
                    {
                        e.Result = null;
                    }
                }
                catch (Exception ex)
                {
                    // Failures outside the per-file catch, such as a missing root folder or a
                    // failed second parse, are handed over as the exception object.
                    e.Result = ex;
                }
            }
        }

        /// <summary>
        /// Загрузить список файлов
        /// </summary>
        /// <param name="rootFolder"></param>
        /// <param name="searchOption"></param>
        /// <param name="extensions"></param>
        /// <returns></returns>
        public static IEnumerable<CommonWrapper> GetReports(string rootFolder, SearchOption searchOption, 
            string[] extensions, bool isShowAll)
        {

            // Static counterpart of worker_DoWork's open mode: it applies the type and level
            // filters and then always the report grouping. __locker serializes calls across all
            // instances and threads.
            lock (__locker)
            {
                List<CommonWrapper> fileNames = new List<CommonWrapper>();

                try
                {
                    List<string> brokenFiles = new List<string>();

                    // Извлекаем все файлы из дерева файлов
                    string[] files = Directory.GetFiles(rootFolder, "*", searchOption);

                    // Извлекаем из дерева файлов только файлы с нужными расширениями
                    var filterFiles = from file in files
                                      join ext in extensions on Path.GetExtension(file) equals ext
                                      select file;

                    List<CommonWrapper> wrappers = new List<CommonWrapper>();
                    foreach (string fileName in filterFiles)
                    {
                        try
                        {
                            var wrapper = CommonWrapper.ParseFromFile(fileName);

                            if (wrapper.DocType != DocTypeEnum.Template && wrapper.DocType != DocTypeEnum.Report)
                                continue;

                            // Оборонке и субъектам мы отображаем файлы только администраторов и своего филиала
                            if (CurrentUser.Instance.AppLevel != AppLevelEnum.Top)
                            {
                                bool showIt = false;
                                if (wrapper.DocType == DocTypeEnum.Report)
                                {
                                    var report = wrapper.Data as Report;
                                    showIt = CurrentUser.Instance.IsFGO == report.IsFGO && 
                                        CurrentUser.Instance.IsSubjectRF == report.IsSubjectRF;
                                }
                                else
                                {
                                    var template = wrapper.Data as Template;
                                    showIt = CurrentUser.Instance.IsFGO == template.IsFGO &&
                                        CurrentUser.Instance.IsSubjectRF == template.IsSubjectRF;
                                }

                                if (!showIt) continue;
                            }

                            if (isShowAll)
                            {
                                wrappers.Add(wrapper);
                            }
                            else
                            {
                                wrappers.Add(wrapper);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Unparsable files are logged and skipped; unlike the dialog, their
                            // paths are not passed back to the caller.
                            brokenFiles.Add(fileName);
                            Logger.Instance.Save(ex);
                        }
                    }

                    // Same grouping and per-group choice as in worker_DoWork: a single file as it
                    // is, else the first unsent copy when sent ones exist, otherwise the last
                    // after a stable sort by SendDate.
                    var wrapperGroups = from a in wrappers.Select(wrapper => new { wrapper, report = wrapper.Data as Report })
                                        group new { a.wrapper.FullFileName } by new 
                                        { 
                                            codeFrom = a.report.CodeFrom, 
                                            year = a.report.Year, 
                                            accPeriod = a.report.Period.Interval.Name,
                                            code = a.report.Code
                                        } into wrapperGroup
                                        select wrapperGroup;

                    foreach (var wrapperGroup in wrapperGroups)
                    {
                        var wrapperList = new List<CommonWrapper>();

                        // Each file is parsed a second time here, outside the per-file catch, so a
                        // failure reaches the outer catch.
                        foreach (var wr in wrapperGroup)
                            wrapperList.Add(CommonWrapper.ParseFromFile(wr.FullFileName));

                        if (wrapperList.Count == 1)
                        {
                            fileNames.Add(wrapperList[0]);
                            continue;
                        }

                        if (wrapperList.Any(a => (a.Data as Report).SendDate == DateTime.MinValue))
                        {
                            if (wrapperList.Any(a => (a.Data as Report).SendDate != DateTime.MinValue))
                            {
                                var tempWrapper = wrapperList.
                                    FirstOrDefault(a => (a.Data as Report).SendDate == DateTime.MinValue);
                                fileNames.Add(tempWrapper);
                            }
                            else
                            {
                                var tempWrapper = wrapperList.OrderBy(a => (a.Data as Report).SendDate).LastOrDefault();
                                fileNames.Add(tempWrapper);
                            }
                        }
                        else
                        {
                            var tempWrapper = wrapperList.OrderBy(a => (a.Data as Report).SendDate).LastOrDefault();
                            fileNames.Add(tempWrapper);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors outside the per-file catch are logged and thrown on to the caller, so
                    // no partial list is returned.
                    Logger.Instance.Save(ex);
                    throw ex;
                }

                return fileNames;
            }
        }

        /// <summary>
        /// Static, so it is shared by every GetReports call whatever the instance; it is separate
        /// from the per-instance _locker.
        /// </summary>
        private static object __locker = new object();

        /// <summary>
        /// Открыть файл по двоиному щелчку мышью
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ProcessListViewDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click follows the same rules as the Open button: nothing happens without a
            // selection or during a scan.
            if (OpenCommand.CanExecute(null)) OpenCommand.Execute(null);
        }

        /// <summary>
        /// Задать сортировку для представления
        /// </summary>
        /// <param name="propertyName"></param>
        public void AddSortDescription(string propertyName)
        {
            // Choosing the column that is the sole sort flips its direction; any other column, or
            // a view with several sorts, starts ascending on the chosen property. Example: from
            // the initial Data.FullName ascending, one call with Data.FullName gives descending,
            // and a second gives ascending again.
            if (WrappersView.SortDescriptions.Count == 1)
            {
                var sortDescription = WrappersView.SortDescriptions[0];
                if (sortDescription.PropertyName == propertyName)
                {
                    var direction = sortDescription.Direction == ListSortDirection.Ascending ?
                        ListSortDirection.Descending : ListSortDirection.Ascending;

                    WrappersView.SortDescriptions.Clear();
                    WrappersView.SortDescriptions.Add(new SortDescription(propertyName, direction));
                }
                else
                {
                    WrappersView.SortDescriptions.Clear();
                    WrappersView.SortDescriptions.Add(new SortDescription(propertyName, ListSortDirection.Ascending));
                }
            }
            else
            {
                WrappersView.SortDescriptions.Clear();
                WrappersView.SortDescriptions.Add(new SortDescription(propertyName, ListSortDirection.Ascending));
            }
        }

        /// <summary>
        /// Фильтры колонок просмотра
        /// Коллекция <Путь, Коллкция спиков возможных значений фильтра>
        /// </summary>
        private Dictionary<string, IEnumerable<FilterColItem>> _filters =
            new Dictionary<string, IEnumerable<FilterColItem>>();

        /// <summary>
        /// Очистка колонок просмотра
        /// </summary>
        private void clearColumnFilters()
        {
            // Resets the filters held by the owner window's six report columns whenever a load
            // starts; the _filters dictionary is changed only through ClearFilter and AddFilter.
            _owner.reportColumnNameType.ClearFilters();
            _owner.reportColumnNameSender.ClearFilters();
            _owner.reportColumnNameReceiver.ClearFilters();
            _owner.reportColumnNameSendAt.ClearFilters();
            _owner.reportColumnNameReportsYear.ClearFilters();
            _owner.reportColumnNameAccountingPeriod.ClearFilters();
        }

        /// <summary>
        /// Отчистить значения фильтра для свойства фильтра
        /// </summary>
        /// <param name="pathFilter">Свойство фильтра</param>
        public void ClearFilter(string pathFilter)
        {
            // Removing an absent key is skipped, and the view is refiltered either way.
            if (_filters.ContainsKey(pathFilter)) _filters.Remove(pathFilter);

            applyFilter();
        }
        
        /// <summary>
        /// Установить значения фильтра для свойства фильтра
        /// </summary>
        /// <param name="filterArg"></param>
        public void AddFilter(ColFilterArg filterArg)
        {
            // A path has at most one entry: a new set of values replaces the old one instead of
            // adding to it.
            if (_filters.ContainsKey(filterArg.PathFilter)) _filters.Remove(filterArg.PathFilter);

            _filters.Add(filterArg.PathFilter, filterArg.FilterColItems);

            applyFilter();
        }

        /// <summary>
        /// Установить фильтр на коллекцию представления
        /// </summary>
        private void applyFilter()
        {
            // filter reads _filters each time it runs, so reassigning the predicate makes the view
            // check every row against the current dictionary.
            WrappersView.Filter = null;
            WrappersView.Filter = filter;
        }

        /// <summary>
        /// A row passes when, for every path with values, its value is among the checked ones:
        /// tests across paths combine with AND, values within a path with OR. Example: Sender
        /// values A checked and B unchecked keep rows from A and drop rows from B. A path whose
        /// value list is empty, or starts with null, is ignored.
        /// </summary>
        private bool filter(object data)
        {
            var wrapper = data as CommonWrapper;

            foreach (var filterDir in _filters)
            {
                string path = filterDir.Key;
                IEnumerable<FilterColItem> vals = filterDir.Value;
                object dataForFilter = getValue(data, path);
                
                if (vals.Any())
                {
                    var filterCol = vals.FirstOrDefault();
                    if (filterCol == null) continue;
                    
                    // Values are compared as ToString() text, so a number and its string form
                    // match.
                    bool hasAnyData = vals.Any(a => a.Data.ToString() == dataForFilter.ToString() && a.IsChecked);

                    if (!hasAnyData) return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Получить значение свойства по переданной строке Property path
        /// </summary>
        /// <param name="item">Объект</param>
        /// <param name="path">Строка Property path</param>
        /// <returns></returns>
        private object getValue(object item, string path)
        {
            // Resolves the path with the same syntax as a XAML binding by binding a throwaway
            // element's Tag to the item and reading it back; a path that does not resolve leaves
            // Tag null.
            FrameworkElement el = new FrameworkElement();

            Binding b = new Binding(path);
            b.Source = item;

            el.SetBinding(FrameworkElement.TagProperty, b);

            return el.Tag;
        }
    }
}
