/*
 * Runs a three-page wizard that picks a report template file for a new submission. The constructor
 * scans the template folder for .mrpt files whose Models IsFGO flag matches the current user,
 * groups them by Period Name, and jumps straight to the second page when only one group exists.
 * Choosing a period type loads its intervals; each change to Year, SelectedInterval or IsViewAll
 * reruns findTemplateFile, which picks, per Models Code, the file with the latest StartedAt not
 * past the interval's start in that year, and HideTemplate then drops lower-versioned '$'
 * variants. Finishing sets DialogResult, User and TemplateFileName before closing the owner
 * window.
 */
using Converter;
using Converter.ExcelConvert;
using MonitoringInput.Distribute;
using MonitoringInput.ExternalData;
using MonitoringInput.Wizard.NewReportWizard.Forms;
using MonitoringInput.Wrappers;
using Shared.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace MonitoringInput.Wizard.NewReportWizard
{
    public class NewReportWizardViewModel : BaseWizardViewModel<NewReportWizardWindow>
    {
        #region КОМАНДЫ

        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// Closes without touching DialogResult, so it keeps the Cancel set in the constructor.
        /// </summary>
        private void onCancelCommand(object data)
        {
            _owner.Close();
        }

        private bool canCancelCommand(object data)
        {
            return true;
        }

        #endregion

        private string _nextButtonText = "Вперед";
        public string NextButtonText
        {
            get { return _nextButtonText; }
            set
            {
                _nextButtonText = value;
                RaisePropertyChanged("NextButtonText");
            }
        }

        #region РЕЗУЛЬТАТ

        private string _templateFileName;
        /// <summary>
        /// Имя выбранного файла шаблона для новой подачи
        /// </summary>
        public string TemplateFileName
        {
            get { return _templateFileName; }
            set
            {
                _templateFileName = value;
                RaisePropertyChanged("TemplateFileName");
            }
        }

        private int _year;
        public int Year
        {
            get { return _year; }
            set
            {
                _year = value;
                RaisePropertyChanged("Year");

                // Every assignment reruns the search, even with an unchanged value; years outside
                // 2010–2100 are ignored there.
                findTemplateFile(Year, SelectedInterval);
            }
        }

        private ObservableCollection<Interval> _intervals;
        public ObservableCollection<Interval> Intervals
        {
            get { return _intervals; }
            set
            {
                _intervals = value;
                RaisePropertyChanged("Intervals");
            }
        }

        private Interval _selectedInterval;
        public Interval SelectedInterval
        {
            get { return _selectedInterval; }
            set
            {
                _selectedInterval = value;
                RaisePropertyChanged("SelectedInterval");

                // During the first loadIntervals Year is still 0, so this call returns at the year
                // check and the later Year assignment does the real search.
                findTemplateFile(Year, SelectedInterval);
            }
        }

        private BaseUser _user = null;
        public BaseUser User
        {
            get { return _user; }
            set
            {
                _user = value;
                RaisePropertyChanged("User");
            }
        }
        #endregion

        public NewReportWizardViewModel(NewReportWizardWindow owner)
            : base(owner)
        {
            // Stays Cancel unless Next on the last page sets OK.
            DialogResult = System.Windows.MessageBoxResult.Cancel;

            Intervals = new ObservableCollection<Interval>();
            ReportPeriodType = new ObservableCollection<string>();
            TemplateWrapperCollection = new ObservableCollection<CommonWrapper>();

            CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);

            // Page order matters: the Next handlers tell pages apart by type, and the constructor
            // starts at index 1 to skip the period-type page.
            _controls = new List<UserControl>
            {
                new ReportPeriodTypeSelectorControl { DataContext = this },
                new InitReportControl { DataContext = this },
                new TemplateSelectorControl { DataContext = this }
            };

            // Must run before the count checks: it fills ReportPeriodType, and leaves it empty
            // when no matching .mrpt file exists.
            loadIntervalGroups();
            if (ReportPeriodType.Count == 0)
            {
                MessageBox.Show("Не найдены шаблоны отчетов. Окно будет закрыто.", "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                // Returning here leaves CurrentControl and the Next and Prev visibility unset.
                _owner.Close();
                return;
            }

            if (ReportPeriodType.Count == 1)
            {
                // With one period type there is nothing to choose, so it is selected and its
                // intervals are loaded here instead of by the first page's Next.
                SelectedReportPeriodType = ReportPeriodType[0];
                loadIntervals(SelectedReportPeriodType);

                CurrentControl = _controls[1];
            }
            else if (ReportPeriodType.Count > 1)
            {
                CurrentControl = _controls.First();
            }

            IsNextVisible = true;
            IsPrevVisible = _controls.Count > 1;
        }

        #region Переопределение
        /// <summary>
        /// Only the last page changes the caption to the finishing text.
        /// </summary>
        protected override void currentControl_changed()
        {
            if (CurrentControl is ReportPeriodTypeSelectorControl)
                NextButtonText = "Вперед";
            else if (CurrentControl is InitReportControl)
                NextButtonText = "Вперед";

            if (CurrentControl is TemplateSelectorControl)
                NextButtonText = "Готово";
        }

        protected override void onNextCommand(object data)
        {
            // Intervals are reloaded for the chosen type before moving on, which also resets
            // SelectedInterval and Year and so reruns the template search.
            if (CurrentControl is ReportPeriodTypeSelectorControl)
            {
                loadIntervals(SelectedReportPeriodType);

                base.onNextCommand(data);
                return;
            }

            if (CurrentControl is InitReportControl)
            {

                base.onNextCommand(data);
                return;
            }

            if (CurrentControl is TemplateSelectorControl)
            {
                // Results are set before Close so they are in place when the window closes.
                DialogResult = MessageBoxResult.OK;

                // Acting for another member stores that member's user; otherwise the logged-in
                // user from CurrentUser.Instance.
                if (IsRunByOtherUser)
                    User = SelectedMember.GetUser();
                else
                    User = CurrentUser.Instance;

                TemplateFileName = SelectedTemplateWrapper.FullFileName;
                _owner.Close();
            }
        }

        protected override bool canNextCommand(object data)
        {
            // The period page needs a selected type, and the second page below needs the search to
            // have found at least one template.
            if (CurrentControl is ReportPeriodTypeSelectorControl)
            {
                return !string.IsNullOrEmpty(SelectedReportPeriodType);
            }

            if (CurrentControl is InitReportControl)
            {
                return TemplateWrapperCollection.Any();
            }

            if (CurrentControl is TemplateSelectorControl)
            {
                // Finishing requires a selected template without errors and, when acting for
                // another member, a selected member.
                return SelectedTemplateWrapper != null && !SelectedTemplateWrapper.HasError
                    && (!IsRunByOtherUser || SelectedMember != null);
            }

            return false;
        }

        #endregion

        #region ШАБЛОНЫ

        private bool _isRunByCurrentUser = true;
        public bool IsRunByCurrentUser
        {
            get { return _isRunByCurrentUser; }
            set
            {
                // The equality guard stops the two setters from calling each other forever, since
                // each sets the other to its negation.
                if (_isRunByCurrentUser == value) return;

                _isRunByCurrentUser = value;
                RaisePropertyChanged("IsRunByCurrentUser");

                IsRunByOtherUser = !IsRunByCurrentUser;
            }
        }

        private bool _isRunByOtherUser = false;
        public bool IsRunByOtherUser
        {
            get { return _isRunByOtherUser; }
            set
            {
                if (_isRunByOtherUser == value) return;

                _isRunByOtherUser = value;
                RaisePropertyChanged("IsRunByOtherUser");

                IsRunByCurrentUser = !IsRunByOtherUser;
                // Finishing while acting for another member also needs a selected member, so Next
                // must be re-evaluated.
                NextCommand.RaiseCanExecuteChanged();
            }
        }

        public List<Member> Members
        {
            // Built anew on every read, sorted by Name, from the current user's child list.
            get { return CurrentUser.Instance.ChildrenListWithUnderTransit.OrderBy(a=>a.Name).ToList(); }
        }

        private Member _selectedMember;
        public Member SelectedMember
        {
            get { return _selectedMember; }
            set
            {
                _selectedMember = value;
                RaisePropertyChanged("SelectedMember");

                NextCommand.RaiseCanExecuteChanged();
            }
        }

        private bool _isVisibleViewAllOptions = false;
        public bool IsVisibleViewAllOptions
        {
            get { return _isVisibleViewAllOptions; }
            set
            {
                if (_isVisibleViewAllOptions == value) return;

                _isVisibleViewAllOptions = value;
                RaisePropertyChanged("IsVisibleViewAllOptions");
            }
        }

        private bool _isViewAll = false;
        public bool IsViewAll
        {
            get { return _isViewAll; }
            set
            {
                if (_isViewAll == value) return;

                _isViewAll = value;
                RaisePropertyChanged("IsViewAll");

                // Toggling rebuilds the list from scratch so HideTemplate can either keep or
                // remove older versions.
                findTemplateFile(Year, SelectedInterval);
            }
        }

        #endregion

        #region загружка шаблонов

        private ObservableCollection<string> _reportPeriodType;
        public ObservableCollection<string> ReportPeriodType
        {
            get { return _reportPeriodType; }
            set
            {
                _reportPeriodType = value;
                RaisePropertyChanged("ReportPeriodType");
            }
        }

        /// <summary>
        /// Stays null when the template folder holds no .mrpt file; each group has a Period Name as
        /// key and at least one file.
        /// </summary>
        private List<IGrouping<string, TemplateGroup>> _templateGroupList;

        private string _selectedReportPeriodType;
        public string SelectedReportPeriodType
        {
            get { return _selectedReportPeriodType; }
            set
            {
                _selectedReportPeriodType = value;
                RaisePropertyChanged("SelectedReportPeriodType");

                // Lets the first page's Next enable as soon as a type is chosen.
                NextCommand.RaiseCanExecuteChanged();
            }
        }

        private ObservableCollection<CommonWrapper> _templateWrapperCollection;
        public ObservableCollection<CommonWrapper> TemplateWrapperCollection
        {
            get { return _templateWrapperCollection; }
            set
            {
                _templateWrapperCollection = value;
                RaisePropertyChanged("TemplateWrapperCollection");
            }
        }

        private CommonWrapper _selectedTemplateWrapper;
        public CommonWrapper SelectedTemplateWrapper
        {
            get { return _selectedTemplateWrapper; }
            set
            {
                _selectedTemplateWrapper = value;
                RaisePropertyChanged("SelectedTemplateWrapper");

                NextCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsVisibleRunAsOptions
        {
            // Run-as options are hidden for the Down level, which has no subordinates.
            get { return CurrentUser.Instance.AppLevel != AppLevelEnum.Down; }
        }

        /// <summary>
        /// Список групп с шаблонами разделяется по именам типов отчетных периодов. Внутри одного типа отчетного периода шаблоны разделяются по саморегулируемым организациям
        /// </summary>
        private void loadIntervalGroups()
        {
            // загрузка файлами
            List<string> files = Directory.GetFiles(ConfigHelper.TemplateFolder, "*", SearchOption.TopDirectoryOnly).Where(a => Path.GetExtension(a) == ".mrpt").ToList();

            // The extension test is case-sensitive, so only lower-case .mrpt files are kept.
            if (files.Count == 0) return;

            // Every file is parsed in full; malformed XML throws, and a missing Period, Name,
            // Models or IsFGO node throws a NullReferenceException. Groups keep the order in which
            // their first file appears in the listing.
            _templateGroupList =
                    (from file in (from @file in files select new { file, element = XElement.Parse(Converter.Utils.ReadFile(@file)) })
                     select new { file, periodTypeName = file.element.Element("Period").Attribute("Name").Value })
                    // выбрать файлы ФГО только для ФГО
                    .Where(a => bool.Parse(a.file.element.Element("Models").Attribute("IsFGO").Value) == CurrentUser.Instance.IsFGO)
                    .GroupBy(a => a.periodTypeName, file => new TemplateGroup { FileName = file.file.file, Template = file.file.element })
                    .Select(fileGroup => fileGroup)
                    .ToList();

            // Only types with at least one file matching the user's IsFGO flag are offered.
            foreach (var group in _templateGroupList)
                ReportPeriodType.Add(group.Key);
        }

        public void loadIntervals(string selectedReportPeriodType)
        {
            Intervals.Clear();

            // Throws unless a group with this key exists; the keys in ReportPeriodType come from
            // those groups.
            IGrouping<string, TemplateGroup> templateGroup = _templateGroupList.Single(a => a.Key == selectedReportPeriodType);

            // выбор первого шаблона, чтобы взять образец дат.
            TemplateGroup templateGroup0 = templateGroup.FirstOrDefault();

            // загрузка из интервалов из шаблона
            XElement period = templateGroup0.Template.Element("Period");
            if (period != null)
            {
                Period selectedPeriod = Period.Parse(period);
                foreach (var interval in selectedPeriod.Intervals)
                    Intervals.Add(interval.Clone());
            }

            SelectedInterval = Intervals.FirstOrDefault();

            // установка значения года по умолчанию
            Year = Math.Max(2016,DateTime.Now.Year);
        }

        /// <summary>
        /// В шаблонах - даты определяющие Год. Поэтому для шаблонов будем мы
        /// использовать дату начала периода, чтобы определить год
        /// </summary>
        private object _locker = new object();
        private void findTemplateFile(int year, Interval interval)
        {
            lock (_locker)
            {
                // Outside 2010–2100 or with no interval, the current list is left as it was.
                if (!(year >= 2010 && year <= 2100)) return;
                if (interval == null) return;

                // Throws ArgumentOutOfRangeException when the interval starts on 29 February and
                // year is not a leap year.
                DateTime startIntervalDate = new DateTime(year, interval.Start.Month, interval.Start.Day);
                // Reads SelectedReportPeriodType rather than a parameter, so the search covers the
                // currently chosen type.
                IGrouping<string, TemplateGroup> templateGroup = _templateGroupList.Single(a => a.Key == SelectedReportPeriodType);

                // Diff is how long before the interval start each template began; a negative Diff
                // means the template starts later.
                var fileGroups = templateGroup
                    .Select(item => new { item, startedAt = DateTime.Parse(item.Template.Element("Models").Attribute("StartedAt").Value) })
                    .Select(a => new TemplateGroup { FileName = a.item.FileName, Template = a.item.Template, Diff = startIntervalDate - a.startedAt });

                // Templates sharing a Models Code compete, and at most one file per Code is
                // listed.
                var resultGroups = fileGroups
                    .Select(item => new { item, code = item.Template.Element("Models").Attribute("Code").Value })
                    .GroupBy(a => a.code, a => new TemplateGroup { FileName = a.item.FileName, Template = a.item.Template, Diff = a.item.Diff })
                    .Select(fileGroup => fileGroup);

                TemplateWrapperCollection.Clear();

                foreach (var resultGroup in resultGroups)
                {
                    //пропустить группы файлов которые слишком далеко
                    if (!resultGroup.Where(a => a.Diff.Days >= 0).Any()) continue;

                    // The smallest non-negative Diff means the latest start: if the interval
                    // starts 90 days after one file's StartedAt and 456 days after another's with
                    // the same Code, the 90-day file wins, and a file whose StartedAt is later is
                    // ignored.
                    TimeSpan minDiff = resultGroup.Where(a => a.Diff.Days >= 0).Min(a => a.Diff);
                    // Ties on Diff take the first file in listing order.
                    string fileName = resultGroup.First(a => a.Diff == minDiff).FileName;
                    // A file removed since the folder scan is skipped.
                    if (File.Exists(fileName))
                        TemplateWrapperCollection.Add(CommonWrapper.ParseFromFile(fileName));
                }

                // Version hiding only matters with several templates; with one or none the
                // view-all option is hidden.
                if (TemplateWrapperCollection.Count > 1)
                    HideTemplate();
                else
                    IsVisibleViewAllOptions = false;

                // The second page's Next depends on the list being non-empty.
                NextCommand.RaiseCanExecuteChanged();
            }
        }

        //если их несколько, скрыть старые файлы, которые по версинк ниже
        /// <summary>
        /// Скрывает ненужные шаблоны.
        /// Если их несколько в списке шаблонов, скрывает старые файлы, которые по версии ниже
        /// </summary>
        private void HideTemplate()
        {
            // en-US makes '.' the decimal separator for the version after '$'. For "Form$1.2.mrpt"
            // the parts are "Form" and "1.2". The version is compared part by part as integers,
            // so "1.10" counts as newer than "1.2".
            CultureInfo provider = CultureInfo.CreateSpecificCulture("en-US");
            // Templates to hide are collected first and removed after the loop, since removing
            // from TemplateWrapperCollection while enumerating it would throw.
            List<CommonWrapper> potential = new List<CommonWrapper>();
            foreach (CommonWrapper template in TemplateWrapperCollection)
            {
                string[] template_name = template.FileName.Replace(".mrpt", "").Split(new[] { '$' });

                // Names without '$' have no version and are never hidden.
                if (template_name.Length > 1)
                {
                    CommonWrapper wrapper = template;
                    // A template is hidden as soon as one other file with the same prefix has a
                    // higher version; with A$1, A$2 and B$1, only A$1 is hidden.
                    foreach (CommonWrapper other_template in TemplateWrapperCollection.Where(o => !o.Equals(wrapper) && o.FileName.StartsWith(template_name[0] + "$")))
                    {
                        string[] other = other_template.FileName.Replace(".mrpt", "")
                                             .Split(new[] { '$' });
                        if (other.Length > 1)
                        {
                            try
                            {
                                // A version part that is not an integer throws in compareVersions;
                                // the catch below then ignores just that pair.
                                if (compareVersions(template_name[1], other[1], provider) < 0)
                                {
                                    potential.Add(template);
                                    break;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }

            // The view-all checkbox is shown only when there is something to hide.
            IsVisibleViewAllOptions = potential.Count > 0;

            // With IsViewAll set, all versions stay listed.
            if (!IsViewAll)
            {
                // Показать только актуальные
                foreach (CommonWrapper template in potential)
                    TemplateWrapperCollection.Remove(template);
            }
        }

        internal static int compareVersions(string a, string b, IFormatProvider provider)
        {
            // int.Parse throws FormatException on empty or non-numeric parts, as in "1..2".
            int[] x = a.Split('.').Select(s => int.Parse(s, provider)).ToArray();
            int[] y = b.Split('.').Select(s => int.Parse(s, provider)).ToArray();
            // Missing parts count as 0, so "1" equals "1.0"; for "2.1" against "2.1.3" the third
            // step compares 0 with 3 and returns -1.
            for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                int p = i < x.Length ? x[i] : 0;
                int q = i < y.Length ? y[i] : 0;
                if (p != q) return p.CompareTo(q);
            }
            return 0;
        }

        #endregion
    }

    /// <summary>
    /// Временный класс для хранения шаблонов для дальнейшей их обработки
    /// </summary>
    public class TemplateGroup
    {
        public string FileName { get; set; }
        public XElement Template { get; set; }
        /// <summary>
        /// Only set in findTemplateFile; groups built in loadIntervalGroups leave it zero.
        /// </summary>
        public TimeSpan Diff { get; set; }
    }
}
