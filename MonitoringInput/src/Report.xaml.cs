/*
 * Shows one report object in a WPF window, with a list of its child reports beside it when it has
 * any. The constructor builds that list and looks up previous-period files. It sets the visibility
 * flags the XAML binds to, then calls BindData, which turns each model of the shown report into a
 * tab. Paragraph models become a column of text blocks or rich-text boxes. Table models become a
 * header grid docked above a scrollable data grid. Rich-text edits are copied back to their
 * paragraph when the box loses focus and set IsChange, while a low-priority background STA thread
 * runs RefreshTime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using Converter;
using Converter.Data;
using Converter.ExcelConvert;
using LocalStorage;
using MonitoringInput.Dictionary;
using MonitoringInput.ExternalData;
using ReportData;
using MonitoringInput.Distribute;
using Utils;
using Application = Microsoft.Office.Interop.Excel.Application;
using Color = System.Windows.Media.Color;
using TextBox = System.Windows.Controls.TextBox;
using Border = System.Windows.Controls.Border;
using Cell = ReportData.Cell;
using Paragraph = ReportData.Paragraph;
using Model = ReportData.Model;

namespace MonitoringInput {
    /// <summary>
    /// Логика взаимодействия для Report.xaml
    /// </summary>
    public partial class ReportWindow: Window {
        #region Visibility
        /// <summary>
        /// Visible only when the running user's organization is the report's sender; like the other
        /// flags here it is set in the constructor before DataContext and InitializeComponent, so
        /// the XAML reads it on first binding.
        /// </summary>
        public Visibility IsUserReport { get; set; }
        /// <summary>
        /// Visible only when the running user's organization is the report's receiver and not its
        /// sender.
        /// </summary>
        public Visibility IsUserHeader { get; set; }
        /// <summary>
        /// FindNewTemplate sets this to Visible unconditionally.
        /// </summary>
        public Visibility IsExistsNewTemplate { get; set; }
        /// <summary>
        /// Visible when the report has at least one child, which is also when LB_Children is shown.
        /// </summary>
        public Visibility IsSumReport { get; set; }
        
        #endregion

        #region Поля
        
        /// <summary>
        /// The report the window was opened with; its sender code is compared with
        /// Cur_ReportObj.Code to decide whether paragraphs are editable.
        /// </summary>
        private ReportObj ReportObj;
        List<Bind> addBinding = new List<Bind>();
        /// <summary>
        /// Replaced by a new dictionary before each table model's cells are added and cleared
        /// afterwards, so its entries only live for one model's AddCell calls.
        /// </summary>
        private Dictionary<string, ReportObj> SourceReportObj = new Dictionary<string, ReportObj> ();
        /// <summary>
        /// Cleared at the start of every BindData, so it only holds text boxes of the report
        /// currently shown.
        /// </summary>
        private readonly Dictionary<Cell, TextBox> AllTextBoxs = new Dictionary<Cell, TextBox> ();
        /// <summary>
        /// Items of LB_Children: the window's own report first, then the children sorted by name;
        /// left empty when there are no children.
        /// </summary>
        private List<Child> AllReports = new List<Child>();
        /// <summary>
        /// The report BindData renders; starts as a wrapper around ReportObj with its sender name
        /// and code.
        /// </summary>
        private Child Cur_ReportObj;
        /// <summary>
        /// Previous-period file name per child, filled by CreateList; a child with no match maps to
        /// "".
        /// </summary>
        private Dictionary<Child, string> AllPrevPeriodFileName = new Dictionary<Child, string> ();
        /// <summary>
        /// Stays null when the interval has no previous interval or no file matches, and is "" when
        /// the interval is null; the constructor skips loading in both cases.
        /// </summary>
        private string PrevPeriodFileName;

        /// <summary>
        /// Loaded from ConfigHelper.PeakLevelsFileName only if that file exists, otherwise empty.
        /// </summary>
        private List<PeakLevel> PeakLevels = new List<PeakLevel> ();

        /// <summary>
        /// Runs RefreshTime as a background thread, so it does not keep the process alive once the
        /// foreground threads end.
        /// </summary>
        private Thread timerefresh;
        /// <summary>
        /// Reset to false before each table model's cells are added.
        /// </summary>
        private bool error;
        private string error_str;
        string Old_Period;

        bool Constraints = false;
        /// <summary>
        /// Recomputed for each table model in BindData; the number of rightmost columns left out of
        /// both grids.
        /// </summary>
        int Delta_Count_columns = 0;

        List<Tool_Tip> Tool_Tips = new List<Tool_Tip>();

        bool cb_notvalue;
        Dictionary<Conditional, string[]> conditional_cash = new Dictionary<Conditional, string[]>();
        Dictionary<Conditional, List<string>> formulas_cash = new Dictionary<Conditional, List<string>>();
        Dictionary<string, string> actualFileNames_cash = new Dictionary<string, string>();

        /// <summary>
        /// Set when the constructor fills Present_text, when a permission-on-empty response is
        /// applied, and when a rich-text paragraph is edited.
        /// </summary>
        private bool IsChange;

        #endregion
        /// <summary>
        /// Loaded through FindReportObj only when SetPrevPeriod found a non-empty file name.
        /// </summary>
        ReportObj PrevReportObj;
        BaseUser RunUser;
        Member TreeUser;

        /// <summary>
        /// Конструктор
        /// </summary>
        public ReportWindow(ReportObj _reportObj, BaseUser _runUser) {
            ReportObj = _reportObj;
            Cur_ReportObj = new Child(ReportObj, ReportObj.SendingData_Sender_Name, ReportObj.SendingData_Sender_Code, false);
            RunUser = _runUser;
            TreeUser = Member.GetMemberById(RunUser.IdOrganization.ToString().ToLower());

            // A store date of DateTime.MinValue is treated as not yet stored, so the presentation
            // text is built from the interval and year and the report is marked changed.
            if (ReportObj.Models_StoreDate == DateTime.MinValue) {
                ReportObj.Present_text = ReportObj.Interval.SetPresent(ReportObj.Properties_Year);
                IsChange = true;
            }

            // Must follow the assignment of Cur_ReportObj, which CreateList puts first in
            // AllReports.
            CreateList();

            SetVisibility();
            FindNewTemplate();
            // Must run before BindData: GetDeltaCountColumns reads Models_HasTerritoryItems.Value,
            // which throws when it has no value.
            if (!ReportObj.Models_HasTerritoryItems.HasValue) ReportObj.Models_HasTerritoryItems = RunUser.HasTerritoryItems;
            IsSumReport = ReportObj.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            SetPrevPeriod();
            if (!PrevPeriodFileName.IsNullOrEmpty()) PrevReportObj = FindReportObj(PrevPeriodFileName);

            // Assigned before InitializeComponent so the bindings created from XAML resolve
            // against this window's properties.
            DataContext = this;
            InitializeComponent();

            // LB_Children and GrSpliter exist only after InitializeComponent, so this branch has
            // to follow it.
            if (ReportObj.Children.Count > 0) LB_Children.ItemsSource = AllReports;
            else {
                LB_Children.Visibility = GrSpliter.Visibility = Visibility.Collapsed;
            }
            if (File.Exists(ConfigHelper.PeakLevelsFileName)) PeakLevels = PeakLevel.LoadFromFile().ToList();

            // Setting Topmost on and then off brings the window to the front without keeping it
            // above other windows.
            Topmost = true;
            Topmost = false;

            // BindData fills named controls such as Tab and TB_Year, so it also depends on
            // InitializeComponent having run.
            BindData();
            GetPermissionsOnEmpty();

            timerefresh = new Thread(RefreshTime) { IsBackground = true, Priority = ThreadPriority.Lowest };
            timerefresh.SetApartmentState(ApartmentState.STA);
            timerefresh.Start();
           
        }

        /// <summary>
        /// For each child that is not loaded and has no permission code, scans the received
        /// permission-on-empty responses for one sent by the up-level user to the current user with
        /// the same year, template code and revision, child code and every interval field. The
        /// first match with a non-empty Kod supplies the code and description and sets IsChange;
        /// matches with an empty Kod are passed over and the scan goes on. int.Parse on the year is
        /// only reached when the earlier conditions hold, and throws on a non-numeric year.
        /// </summary>
        private void GetPermissionsOnEmpty() {
            if (ReportObj.Children.Count > 0) {
                foreach (var child in ReportObj.Children.Where(o => !o.IsLoad && o.PermissionOnEmptyCode.IsNullOrEmpty())) {
                    // The same response list is read again for every qualifying child.
                    var curReport = Storage.Instance.PermissionOnEmptyResponses;
                    if (curReport.Receive.Count > 0) {
                        foreach (var response in curReport.Receive) {
                            // Interval start and end are compared as pairs whose First is the day
                            // and Second the month.
                            if (response.CodeFrom == UpLevelUser.Instance.Code
                                && response.CodeTo == CurrentUser.Instance.Code
                                && response.Year == int.Parse(ReportObj.Properties_Year)
                                && response.CodeTemplate == ReportObj.Models_Code
                                && response.RevisionTemplate == ReportObj.Models_Revision
                                && response.MemberCode == child.Code
                                && ReportObj.Interval.Key.ToString() == response.Interval.Key
                                && ReportObj.Interval.PrevKey.ToString() == response.Interval.PrevKey
                                && ReportObj.Interval.Name == response.Interval.Name
                                && ReportObj.Interval.Start.First == response.Interval.Start.Day
                                && ReportObj.Interval.Start.Second == response.Interval.Start.Month
                                && ReportObj.Interval.End.First == response.Interval.End.Day
                                && ReportObj.Interval.End.Second == response.Interval.End.Month) {

                                if (!response.Kod.IsNullOrEmpty()) {
                                    child.PermissionOnEmptyCode = response.Kod;
                                    child.PermissionOnEmptyComment = response.Description;
                                    IsChange = true;
                                    // Leaves only the response loop; the outer loop continues with
                                    // the next child.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds AllReports from scratch; with no children it stays empty and the constructor
        /// hides the list box.
        /// </summary>
        private void CreateList() {
            AllReports = new List<Child>();

            if (ReportObj.Children.Count == 0)
                return;

            AllReports.Add(Cur_ReportObj);
            foreach (Child _child in ReportObj.Children.OrderBy(o => o.Name)) {
                AllReports.Add(_child);
                AllPrevPeriodFileName.Add(_child, GetPrevPeriodFileName(_child));
            }
        }

        /// <summary>
        /// Получение формы пред периода
        /// </summary>
        /// <returns></returns>
        private string GetPrevPeriodFileName(Child _child) {
            // Finds the interval whose Key equals the current interval's PrevKey and computes its
            // year: when Key is greater than PrevKey the previous interval lies in the same year,
            // otherwise in the year before. Example: Key 3, PrevKey 2 keeps Properties_Year, while
            // Key 1, PrevKey 4 uses Properties_Year minus one. The mask is name$revision$sender
            // code$period$*.rptm, and GetActualFileName resolves it to a file name or null.
            if (_child.ReportObj != null && _child.ReportObj.Interval != null) {
                var i_prev = _child.ReportObj.Intervals.FirstOrDefault(o => o.Key == _child.ReportObj.Interval.PrevKey);
                if (i_prev != null) {
                    int year = _child.ReportObj.Interval.Key > _child.ReportObj.Interval.PrevKey
                                   ? _child.ReportObj.Properties_Year.ToInt()
                                   : _child.ReportObj.Properties_Year.ToInt() - 1;
                    // The period part comes from GetPeriod on the window's own report, called with
                    // the child's computed year and previous interval.
                    string prevfilemask = string.Format("{0}${1}${2}${3}$*{4}", _child.ReportObj.Models_Name,
                                                         _child.ReportObj.Models_Revision,
                                                         _child.ReportObj.SendingData_Sender_Code,
                                                         ReportObj.GetPeriod(year.ToString(CultureInfo.InvariantCulture), i_prev), ".rptm");
                    string file = GetActualFileName(prevfilemask);
                    if (file != null) {
                        return file;
                    }
                }
            }
            // "" means no previous interval or no matching file, and is what CreateList stores for
            // that child.
            return "";
        }

        /// <summary>
        /// Получение формы пред периода
        /// </summary>
        private void SetPrevPeriod() {
            // Same lookup as GetPrevPeriodFileName, but for the shown report, and it leaves
            // PrevPeriodFileName untouched when no previous interval or file is found.
            if (Cur_ReportObj.ReportObj.Interval != null) {
                var i_prev = Cur_ReportObj.ReportObj.Intervals.FirstOrDefault(o => o.Key == Cur_ReportObj.ReportObj.Interval.PrevKey);
                if (i_prev != null) {
                    int year = Cur_ReportObj.ReportObj.Interval.Key > Cur_ReportObj.ReportObj.Interval.PrevKey
                                   ? Cur_ReportObj.ReportObj.Properties_Year.ToInt()
                                   : Cur_ReportObj.ReportObj.Properties_Year.ToInt() - 1;
                    string prevfilemask = string.Format("{0}${1}${2}${3}$*{4}", Cur_ReportObj.ReportObj.Models_Name,
                                                         Cur_ReportObj.ReportObj.Models_Revision,
                                                         Cur_ReportObj.ReportObj.SendingData_Sender_Code,
                                                         ReportObj.GetPeriod(year.ToString(CultureInfo.InvariantCulture), i_prev), ".rptm");
                    string file = GetActualFileName(prevfilemask);
                    if (file != null) {
                        PrevPeriodFileName = file; 
                    }
                }
            } else {
                PrevPeriodFileName = "";
            }
        }

        /// <summary>
        /// Расчет видимости элементов
        /// </summary>
        private void SetVisibility() {

            // The sender check comes first, so a user whose organization is both sender and
            // receiver gets the sender view.
            if (RunUser.IdOrganization == ReportObj.SendingData_Sender_Id) {
                IsUserReport = Visibility.Visible;
                IsUserHeader = Visibility.Collapsed;
            }
            else if (RunUser.IdOrganization == ReportObj.SendingData_Receiver_Id) {
                IsUserReport = Visibility.Collapsed;
                IsUserHeader = Visibility.Visible;
            }
            else {
                IsUserReport = Visibility.Collapsed;
                IsUserHeader = Visibility.Collapsed;
            }
        }

        private void FindNewTemplate() {
            IsExistsNewTemplate = Visibility.Visible;
        }

        /// <summary>
        /// Биндинг данных
        /// </summary>
        private void BindData() {
            // Clearing first lets BindData rebuild the tabs for a different Cur_ReportObj without
            // leftover controls.
            AllTextBoxs.Clear();
            Tab.Items.Clear();

            Name.Text = Cur_ReportObj.ReportObj.Models_Name;
            FullName.Text = Cur_ReportObj.ReportObj.Models_FullName;
            Rev.Text = Cur_ReportObj.ReportObj.Models_Revision;
            Present_Date.Text = Cur_ReportObj.ReportObj.Present_text;
            TB_Period.Text = Cur_ReportObj.ReportObj.Interval.Name;
            Org.Text = Cur_ReportObj.ReportObj.SendingData_Sender_Name;
            TB_Year.Text = Cur_ReportObj.ReportObj.Properties_Year;
            
            for (int m = 0; m < Cur_ReportObj.ReportObj.Models.Count; m++) {
                Model _model = Cur_ReportObj.ReportObj.Models[m];

                // The model index in Tag is how richTextBox_LostKeyboardFocus finds the model
                // again from an edited box.
                Grid grid = new Grid { Tag = m };
                
                // Paragraph models get one auto-height row per paragraph or table, each wrapped in
                // a bordered cell.
                if (_model.IsWord) {
                    var col = new ColumnDefinition();
                    grid.ColumnDefinitions.Add(col);
                    
                    for (int i = 0; i < _model.ParagraphOrTables.Count; i++) {
                        RowDefinition row = new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)};
                        grid.RowDefinitions.Add(row);
                    }
                    int r = 0;
                    foreach (ParagraphOrTable p_or_t in _model.ParagraphOrTables) {
                        Border border = new Border {Margin = new Thickness(1)};
                        if (p_or_t.Paragraph != null) AddWordElement(border, p_or_t.Paragraph);
                        else {
                            // A table's nested grid also carries the model index, because the
                            // focus handler reads Tag from the grid directly around the edited
                            // box's border, which here is this one.
                            Grid t_grid = new Grid { Tag = m };

                            col = new ColumnDefinition();
                            t_grid.ColumnDefinitions.Add(col);

                            for (int i = 0; i < p_or_t.Paragraphs.Count; i++) {
                                RowDefinition row = new RowDefinition();
                                t_grid.RowDefinitions.Add(row);
                            }
                            int p_r = 0;
                            foreach (Paragraph item in p_or_t.Paragraphs) {
                                Border p_border = new Border { Margin = new Thickness(1) };
                                AddWordElement(p_border, item);
                                Grid.SetRow(p_border, p_r);
                                Grid.SetColumn(p_border, 0);
                                t_grid.Children.Add(p_border);
                                p_r++;
                            }
                            border.Child = t_grid;
                        }
                        Grid.SetRow(border, r);
                        Grid.SetColumn(border, 0);
                        grid.Children.Add(border);
                        r++;
                    }

                    ScrollViewer sv = new ScrollViewer { Content = grid };
                    TabItem tabIt = new TabItem {Header = _model.SheetName, Content = sv};
                    Tab.Items.Add(tabIt);
                } else {
                    // Table models: the header grid sits in its own ScrollViewer docked at the
                    // top, and the data grid's ScrollViewer fills the rest.
                    Grid grid_header = new Grid { Tag = m };
                    DockPanel dp = new DockPanel();
                    ScrollViewer sv = new ScrollViewer {Content = grid};
                    ScrollViewer sv_header = new ScrollViewer { Content = grid_header };
                    dp.Children.Add(sv_header);
                    DockPanel.SetDock(sv_header, Dock.Top);
                    dp.Children.Add(sv);
                    // Staying -1 when the model has no header cells makes every data row get
                    // MinHeight 30 and shows all non-header cells.
                    int max_row_header = -1;
                    int start_row_header = 0;

                    Delta_Count_columns = GetDeltaCountColumns(Cur_ReportObj.ReportObj, _model);

                    if (_model.Cells.Count(cell => cell.IsHeader) > 0) {
                        max_row_header = _model.Cells.Where(cell => cell.IsHeader).Max(cell => cell.Row);
                        // start_row_header is the lowest row of a header cell in column 0, or 0 if
                        // there is none. Example: header cells in rows 0 to 2, with column-0
                        // headers in rows 1 and 2, give start 1 and max 2. Three header rows are
                        // created, only row 2 gets MinHeight 30, and the row-0 cells are not
                        // added.
                        start_row_header =_model.Cells.Where(cell => cell.IsHeader && cell.Column == 0).Select(cell => cell.Row).DefaultIfEmpty(start_row_header).Min();
                        for (int r = 0; r <= max_row_header; r++) {
                            RowDefinition row = new RowDefinition();
                            if (r > start_row_header)
                                row.MinHeight = 30;
                            grid_header.RowDefinitions.Add(row);
                        }

                        for (int c = 0; c < _model.Columns - Delta_Count_columns; c++) {
                            var col = new ColumnDefinition();
                            grid_header.ColumnDefinitions.Add(col);
                        }
                    }


                    // The data grid gets all _model.Rows rows, including those up to
                    // max_row_header; these stay empty with no minimum height because only later
                    // rows receive cells.
                    for (int r = 0; r < _model.Rows; r++) {
                        RowDefinition row = new RowDefinition();
                        if (r > max_row_header)
                            row.MinHeight = 30;
                        grid.RowDefinitions.Add(row);
                    }

                    for (int c = 0; c < _model.Columns - Delta_Count_columns; c++) {
                        var col = new ColumnDefinition();
                        grid.ColumnDefinitions.Add(col);
                    }

                    // Per-model state for AddCell is reset here, before either grid is filled.
                    error = false;
                    SourceReportObj = new Dictionary<string, ReportObj>();

                    // Header cells above start_row_header or in the columns dropped by
                    // Delta_Count_columns are skipped.
                    foreach (Cell _header in _model.Cells.Where(cell => cell.IsHeader && cell.Row >= start_row_header && cell.Column < _model.Columns - Delta_Count_columns)) {
                        AddCell(grid_header, _model, _header, m);
                    }

                    // Only non-header cells below the last header row and within the kept columns
                    // go into the data grid.
                    foreach (Cell _cell in _model.Cells.Where(cell => !cell.IsHeader && cell.Row > max_row_header && cell.Column < _model.Columns - Delta_Count_columns)) {
                        AddCell(grid, _model, _cell, m);
                    }

                    TabItem tabIt = new TabItem { Header = _model.SheetName, Content = dp};
                    Tab.Items.Add(tabIt);
                    SourceReportObj.Clear();
                }
            }

            // Property changes of the shown report are routed to d_PropertyChanged.
            Cur_ReportObj.ReportObj.PropertyChanged += (d_PropertyChanged);
        }

        /// <summary>
        /// Counts the distinct columns that contain data cells; when the report has no territory
        /// items, half of them (integer division) are dropped from the right. Example: five
        /// distinct data columns give a delta of 2. Paragraph models always give 0. The Contains
        /// check in the Where is evaluated lazily during the foreach, so it sees columns added in
        /// earlier iterations and keeps the list distinct.
        /// </summary>
        private static int GetDeltaCountColumns(ReportObj _reportObj, Model _model) {
            int delta = 0;

            if (!_model.IsWord) {
                List<int> col_data = new List<int>();
                foreach (var item in _model.Cells.Where(cell => cell.IsData && !col_data.Contains(cell.Column))) {
                    col_data.Add(item.Column);
                }
                delta = !_reportObj.Models_HasTerritoryItems.Value ? col_data.Count / 2: 0;
            }
            return delta;
        }


        /// <summary>
        /// Биндинг нового слова
        /// </summary>
        /// <param name="_border"></param>
        /// <param name="_paragraph"></param>
        private void AddWordElement(Border _border, Paragraph _paragraph) {
            // Read-only paragraphs become a wrapping TextBlock with the paragraph's style and one
            // $placeholder$ filled in. Others become a RichTextBox showing the paragraph's own
            // document with a minimum height of 100.
            UIElement element = null;

            if (_paragraph.IsReadonly) {
                element = new TextBlock { Tag = _paragraph.Number };
                string value = _paragraph.Text;
                value = UpdateKeyFieldInWord(value);
                ((TextBlock) element).Text = value;
                ((TextBlock) element).Style = _paragraph.FontAndParagraphFormat.Style;
                ((TextBlock) element).TextWrapping = TextWrapping.Wrap;
            }
            else {
                element = new RichTextBox { Tag = _paragraph.Number };
                ((RichTextBox) element).Document = _paragraph.Document;
                ((RichTextBox) element).MinHeight = 100;
                ((RichTextBox) element).BorderBrush = new SolidColorBrush(Colors.Orchid);
                // Editing is allowed only when the shown report is the window's own report, its
                // file is valid, it is not yet successful, and the user is its sender; otherwise
                // the box is read-only and gets no focus handler.
                bool is_readonly = (Cur_ReportObj.Code != ReportObj.SendingData_Sender_Code || !ReportObj.IsValidFile
                                   || ReportObj.IsSuccess) || IsUserReport != Visibility.Visible;
                if (is_readonly)
                    ((RichTextBox) element).IsReadOnly = true;
                else element.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(richTextBox_LostKeyboardFocus);
            }
            
            _border.Child = element;
            // The "W" prefix plus paragraph number is the key Model.GetParagraph receives in
            // richTextBox_LostKeyboardFocus.
            _border.Tag = string.Format("W{0}", _paragraph.Number);
            _paragraph.PropertyChanged += (d_PropertyChanged);
        }

        private string UpdateKeyFieldInWord(string _text) {
            // The second search starts after the first dollar sign, so text with only one $ is
            // returned unchanged.
            if (_text.Contains("$") && _text.IndexOf('$', _text.IndexOf('$') + 1) > 0) {
                object o = Cur_ReportObj.ReportObj;
                // The property name is the text between the first two dollar signs, so only
                // one placeholder per paragraph is replaced. Example: "Year $Properties_Year$"
                // gets the report year.
                string prop = _text.Substring(_text.IndexOf('$') + 1, _text.IndexOf('$', _text.IndexOf('$') + 1) - _text.IndexOf('$') - 1);
                // GetProperty looks the name up on the shown report, so the placeholder must match
                // one of its property names.
                o = o.GetProperty<object>(prop);
                // Every occurrence of this placeholder is replaced; a null property value gives a
                // null replacement, which String.Replace treats as removing the placeholder.
                _text = _text.Replace(string.Format("${0}$",prop), o?.ToString());
            }
            return _text;
        }

        /// <summary>
        /// Walks from the box to its Border and Grid as BindData built them: the grid's Tag gives
        /// the model index and the border's Tag the paragraph key. If no paragraph matches, nothing
        /// is changed; otherwise the box's document is stored on the paragraph and IsChange is set.
        /// The casts throw if the element tree differs from that layout.
        /// </summary>
        private void richTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            var richTextBox = (RichTextBox) sender;
            Border border = (Border) richTextBox.Parent;
            Grid grid = (Grid) border.Parent;
            Model model = Cur_ReportObj.ReportObj.Models[grid.Tag.ToInt()];
            Paragraph paragraph = model.GetParagraph(border.Tag.ToString());
            if (paragraph != null) {
                IsChange = true;
                paragraph.Document = richTextBox.Document;
            }
        }
    }
}
