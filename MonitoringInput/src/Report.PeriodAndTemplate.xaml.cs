/*
 * Implements the report window's command handlers and UI event handlers for a report that can hold
 * child reports from subordinate organizations. CanExecute handlers decide whether commands are
 * enabled and, as side effects, show or hide buttons and rebuild the status-bar description of the
 * selected cell. Executed handlers do three jobs: they write period-closing tickets for each
 * distribution member, swap in another revision of the template while carrying over entered
 * values, and create requests for permission to submit an empty report. ReportObj is the loaded
 * report and Cur_ReportObj is the report currently displayed; wherever either is switched here,
 * ClearWordDocument runs first and BindData runs after. Ticket and request lists are persisted
 * through LocalStorage.Storage.Instance.Save, and unsaved report edits are flagged through
 * IsChange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Converter;
using Converter.Data;
using Microsoft.Office.Interop.Excel;
using MonitoringInput.Dialogs;
using MonitoringInput.Distribute;
using MonitoringInput.ExternalData;
using MonitoringInput.Outgoing;
using ReportData;
using Utils;
using Application = System.Windows.Application;
using Border = System.Windows.Controls.Border;
using Button = System.Windows.Controls.Button;
using Cell = ReportData.Cell;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using Style = System.Windows.Style;
using TextBox = System.Windows.Controls.TextBox;
using Visibility = System.Windows.Visibility;

namespace MonitoringInput
{
    public partial class ReportWindow
    {
        #region Events

        /// <summary>
        /// Runs every time WPF requeries commands, so besides answering CanExecute it also sets the
        /// find-child-error button's visibility and rebuilds the status bar for the selected cell
        /// on each requery.
        /// </summary>
        private void cCanFindChildError(object sender, CanExecuteRoutedEventArgs e) {
            // True only when child reports exist, some non-Word model has a cell flagged
            // IsErrorChild, and the displayed report has the same Models_GUID as ReportObj.
            var if_childerror = ReportObj.Children.Count > 0 && ReportObj.Models.Any(o => !o.IsWord && o.Cells.Any(c => c.IsErrorChild)) && ReportObj.Models_GUID == Cur_ReportObj.ReportObj.Models_GUID;
            // _updateSource: false means querying the cell here must not write the text box into
            // the cell, because CanExecute runs whenever WPF requeries commands.
            var cur_cell = this.GetCurCell(_updateSource: false);
            var cur_model = this.GetCurrentModel();
            // Enablement depends on the selected cell alone, while the button's visibility below
            // depends on the whole report, so the button can be visible yet disabled.
            e.CanExecute = cur_cell != null && cur_cell.IsErrorChild && this.ReportObj.IsValidFile;
            this.B_FindChildError.Visibility = if_childerror ? Visibility.Visible : Visibility.Collapsed;
            // When the status bar is null, only CanExecute and the button visibility are updated.
            if(this.TB_StatusBar != null) {
                if(cur_cell == null) {
                    // Inlines are cleared before Text is set, so that no spans from the previous
                    // cell remain.
                    this.TB_StatusBar.Inlines.Clear();
                    this.TB_StatusBar.Text = "отсутствует";
                } else {
                    this.TB_StatusBar.Inlines.Clear();
                    this.TB_StatusBar.Text = "";
                    // This one bold style is shared by the spans holding the cell name, the value
                    // and the previous-period notes, while the label spans stay plain.
                    Style style = new Style();
                    style.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
                    Span span = new Span();
                    span.Inlines.Add("ячейка - ");
                    TB_StatusBar.Inlines.Add(span);
                    span = new Span();
                    var cell_name = GetCellName(cur_model, cur_cell);
                    // Long names are cut to their first 67 characters plus "...", so the result is
                    // exactly 70 characters; for example, a 100-character name shows 67 characters
                    // and the ellipsis.
                    if(cell_name.Length > 70) {
                        cell_name = string.Format("{0}...", cell_name.Substring(0, 67));
                    }
                    span.Inlines.Add(cell_name);
                    span.Style = style;
                    TB_StatusBar.Inlines.Add(span);
                    span = new Span();
                    span.Inlines.Add(", значение - ");
                    TB_StatusBar.Inlines.Add(span);
                    span = new Span();
                    // A null value is shown as an empty string.
                    span.Inlines.Add(cur_cell.Value??"");
                    span.Style = style;
                    TB_StatusBar.Inlines.Add(span);
                    
                    // For a cell flagged IsErrorChild, the text says subordinate organizations
                    // hold contradictory data. If the cell is also IsError, it adds one state: a
                    // resolution found in PwdResponses takes precedence over a request in
                    // PwdRequests, and otherwise the restriction is named. Each state is followed
                    // by the cell's Tooltip.
                    if(cur_cell.IsErrorChild) {
                        span = new Span();
                        if(cur_cell.IsError) {
                            if(cur_cell.IsResolve(LocalStorage.Storage.Instance.PwdResponses)) {
                                span.Inlines.Add(string.Format(", в подотчетной(-ых) организации(-ях) имеются противоричивые данные, имеется разрешение на ввод противоричивых данных - {0}", cur_cell.Tooltip));
                                }
                            else if(cur_cell.IsRequest(LocalStorage.Storage.Instance.PwdRequests)) {
                                span.Inlines.Add(string.Format(", в подотчетной(-ых) организации(-ях) имеются противоричивые данные, имеется запрос на ввод противоричивых данных - {0}", cur_cell.Tooltip));
                            }
                            else {
                                span.Inlines.Add(string.Format(", в подотчетной(-ых) организации(-ях) имеются противоричивые данные, имеется ограничение - {0}", cur_cell.Tooltip));
                            }
                        } else {
                            span.Inlines.Add(", в подотчетной(-ых) организации(-ях) имеются противоричивые данные");
                        }
                        TB_StatusBar.Inlines.Add(span);
                    } else {
                        // An ordinary cell gets the same three-way resolution/request/restriction
                        // text, without the subordinate-organization wording, and only when
                        // IsError is set; otherwise nothing is added.
                        if(cur_cell.IsError) {
                            span = new Span();

                            if(cur_cell.IsResolve(LocalStorage.Storage.Instance.PwdResponses)) {
                                span.Inlines.Add(string.Format(", имеется разрешение на ввод противоричивых данных - {0}", cur_cell.Tooltip));                               
                            }
                            else if(cur_cell.IsRequest(LocalStorage.Storage.Instance.PwdRequests)) {
                                span.Inlines.Add(string.Format(", имеется запрос на ввод противоричивых данных - {0}", cur_cell.Tooltip));
                            }
                            else {
                                span.Inlines.Add(string.Format(", имеется ограничение - {0}", cur_cell.Tooltip));
                            }
                            TB_StatusBar.Inlines.Add(span);
                        }
                    }
                    
                    // IsExcess and IsIncrement are strings holding the previous-period value; a
                    // non-empty string means the flag is set, and both notes can be appended for
                    // the same cell.
                    if (!cur_cell.IsExcess.IsNullOrEmpty()) {
                        span = new Span();
                        span.Inlines.Add(string.Format("значение меньше, чем в предыдущем периоде (предыдущее - {0})", cur_cell.IsExcess));
                        span.Style = style;
                        TB_StatusBar.Inlines.Add(span);
                    }
                    if(!cur_cell.IsIncrement.IsNullOrEmpty()) {
                        span = new Span();
                        span.Inlines.Add(string.Format("существенное увеличение (предыдущее - {0})", cur_cell.IsIncrement));
                        span.Style = style;
                        TB_StatusBar.Inlines.Add(span);
                    }
                        
                }
            }
        }

        /// <summary>
        /// Does nothing unless a received ClosePeriod ticket matches this report's template id,
        /// year and interval key. When one matches, a copy addressed to each distribution member is
        /// written into that member's upload folder and recorded as sent.
        /// </summary>
        private void cPeriodComplete(object sender, ExecutedRoutedEventArgs e) {
            // Year and interval key are compared as strings, since Properties_Year is held as text
            // and Interval.Key is converted with ToString.
            var ticket = LocalStorage.Storage.Instance.Tickets.Receive.FirstOrDefault(o => o.TicketType == TicketTypeEnum.ClosePeriod && ((Template)o.SourceData).Id == ReportObj.Models_GUID_Template && o.Period.Year.ToString() == ReportObj.Properties_Year && o.Period.Interval.Key == ReportObj.Interval.Key.ToString());
            if (ticket != null)
            {
                foreach (var member in ConfigHelper.DistributeMembers)
                {
                    // The addressee fields are set on a clone for each member, not on the received
                    // ticket itself.
                    var data = (Ticket)ticket.Clone();
                    data.NameTo = member.Name;
                    data.CodeTo = member.Code;
                    data.IdTo = new Guid(member.Id);
                    var fileName = Path.Combine(member.UploadFolder.FullName, data.FileName);
                    // If the target file already exists, the user is asked whether to overwrite
                    // it; answering No skips this member completely, so no ticket is added to Send
                    // and no file is written.
                    if (File.Exists(fileName))
                    {
                        var rs = MessageBox.Show(string.Format("Файл\r\n\"{0}\"\r\nуже существует.\r\n\r\nПерезаписать?", fileName), "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                        if (rs == MessageBoxResult.No)
                        {
                            continue;
                        }
                        // The attributes are reset to Normal first so that a read-only file can
                        // still be deleted.
                        File.SetAttributes(fileName, FileAttributes.Normal);
                        File.Delete(fileName);
                    }
                    LocalStorage.Storage.Instance.Tickets.Send.Add(data);
                    data.SaveToFile(member.UploadFolder.FullName);
                }
                // Storage is saved once after the loop, and the completion message is shown even
                // if some members were skipped.
                LocalStorage.Storage.Instance.Save();
                MessageBox.Show(string.Format("В подкаталогах каталога\r\n\"{0}\" для всех подотчетных организаций сформирован файл квитанции о закрытии отчетного периода.\r\n\r\nДля завершения операции отправьте сформированные файлы соответствующим адресатам", ConfigHelper.OutgoingDownLevelFolder), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            
        }

        /// <summary>
        /// Enables the command and reveals its button only when ReportObj.IsSuccess is set, the
        /// user-report view is visible and children exist; otherwise CanExecute keeps its default
        /// of false.
        /// </summary>
        private void cCanPeriodComplete(object sender, CanExecuteRoutedEventArgs e) {
            if (ReportObj.IsSuccess && IsUserReport == Visibility.Visible && ReportObj.Children.Count > 0) {
                B_PeriodComplete.Visibility = Visibility.Visible;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// The check is on ReportObj.Children alone, regardless of which report is displayed.
        /// </summary>
        private void cCanUpdateTemplate(object sender, CanExecuteRoutedEventArgs e) {
            // A template can be swapped only while the main report has no child reports.
            e.CanExecute = ReportObj.Children.Count == 0;
        }

        /// <summary>
        /// After confirmation, the user picks a .mrpt file from TemplateFolder and its subfolders.
        /// A new report is built from it for the same year and interval, non-empty data values and
        /// comments are copied over, and then the window switches to the new report.
        /// </summary>
        private void cUpdateTemplate(object sender, ExecutedRoutedEventArgs e) {
            if(MessageBox.Show("Вы уверены, что хотите обновить шаблон?", "Подтверждение операции", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                var rs = OpenFileWindow.Show(Owner, ConfigHelper.TemplateFolder, new[] { ".mrpt" }, SearchOption.AllDirectories, "Выбор нового шаблона", OpenFileViewTypeEnum.Template);
                if (rs != null)
                {
                    var file = rs.Wrapper.FullFileName;
                    // The interval is rebuilt from ReportObj.Interval. Start, End and Present
                    // pairs hold the day in First and the month in Second. IsDayUsed is set when
                    // Delta is 0 and IsDeltaUsed when Delta is positive; for example, Delta 5
                    // gives false/true, and a negative Delta leaves both false.
                    ReportData.ReportObj newReportObj =
                        ReportHelper.GetReportDataForCreateNew(file, ReportObj.Properties_Year.ToInt(),
                           new Converter.ExcelConvert.Interval
                           {
                               Start = new Converter.ExcelConvert.Start {Day = ReportObj.Interval.Start.First, Month = ReportObj.Interval.Start.Second},
                               End = new Converter.ExcelConvert.End { Day = ReportObj.Interval.End.First, Month = ReportObj.Interval.End.Second },
                               Key = ReportObj.Interval.Key.ToString(),
                               Name = ReportObj.Interval.Name,
                               Present = new Converter.ExcelConvert.Present{Day = ReportObj.Interval.Present.First, Delta =  ReportObj.Interval.Delta, IsDayUsed = ReportObj.Interval.Delta == 0, IsDeltaUsed = ReportObj.Interval.Delta > 0, Month = ReportObj.Interval.Present.Second},
                               PrevKey = ReportObj.Interval.PrevKey.ToString()
                           }, rs.SelectedUser
                        );
                    // Only a different revision of the same template is accepted; a different
                    // Models_Code aborts before anything in the window changes.
                    if (newReportObj.Models_Code != ReportObj.Models_Code)
                    {
                        MessageBox.Show("Выбран шаблон отличный от текущего! Возможен выбор только текущего шаблона, но другой версии.", "Некорректный выбор шаблона", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    // Values move from the old ReportObj into newReportObj before the swap. Word
                    // models are skipped, so their content is not carried over.
                    foreach (var model in ReportObj.Models)
                    {
                        if (!model.IsWord)
                        {
                            var new_model = newReportObj.Models.FirstOrDefault(o => o.SheetName == model.SheetName);
                            if (new_model != null)
                            {
                                foreach (var cell in model.Cells.Where(o => o.IsData && !o.Value.IsNullOrEmpty()))
                                {
                                    // Cells are matched only by Row and Column on a sheet of the
                                    // same name. A value whose position has no counterpart in the
                                    // new revision is dropped.
                                    var new_cell = new_model.Cells.FirstOrDefault(o => o.Row == cell.Row && o.Column == cell.Column);
                                    if (new_cell != null)
                                    {
                                        new_cell.Value = cell.Value;
                                        new_cell.Comment = cell.Comment;
                                    }
                                }
                            }
                        }
                    }
                    // This runs while Cur_ReportObj still refers to the old report, so the Word
                    // tabs are found by the old sheet names.
                    ClearWordDocument();
                    ReportObj = newReportObj;
                    // The displayed report is reset to one wrapping the new report under its own
                    // sender name and code, so any child view that was previously selected is
                    // abandoned.
                    Cur_ReportObj = new Child(ReportObj, ReportObj.SendingData_Sender_Name, ReportObj.SendingData_Sender_Code, false);
                    // A Models_StoreDate of DateTime.MinValue causes the presentation text to be
                    // recomputed from the interval and year.
                    if (ReportObj.Models_StoreDate == DateTime.MinValue)
                    {
                        ReportObj.Present_text = ReportObj.Interval.SetPresent(ReportObj.Properties_Year);
                        IsChange = true;
                    }
                    // HasTerritoryItems is taken from RunUser only when the new template leaves it
                    // unset.
                    if (!ReportObj.Models_HasTerritoryItems.HasValue)
                        ReportObj.Models_HasTerritoryItems = RunUser.HasTerritoryItems;
                    BindData();
                    if (Tab.Items.Count > 0)
                        Tab.SelectedIndex = 0;
                    // This is set unconditionally, because the carried-over values live only in
                    // the new, unsaved object.
                    IsChange = true;
                    MessageBox.Show("Шаблон изменен!", "Подтверждение операции", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Runs after the content is first rendered, when ActualWidth values exist for the width
        /// correction. It then collects a closed-period notice and a checksum failure into one
        /// banner, joined by a line break.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            CorrectWidthTextBox();
            string data = "";
            if (ReportObj.IsSuccess)
                data = "По данному отчету закрыт отчетный период, изменение невозможно!";

            // The missing-linked-file warning appears only for the user's own report with no
            // children, and only while NotViewWarning is unset. Answering No sets NotViewWarning
            // and IsChange, so the choice is stored with the report.
            if (error && !ReportObj.NotViewWarning && ReportObj.Children.Count == 0 && IsUserReport == Visibility.Visible)
                if (MessageBox.Show(error_str+"\r\nПроверять наличие файла при следующем открытии?", "Ошибка при определении ссылки на другой файл",
                                    MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.No)
                {
                    ReportObj.NotViewWarning = true;
                    IsChange = true;
                }
            if (!ReportObj.IsValidFile)
            {
                MessageBox.Show("Ошибка контрольной суммы файла!", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                if (!string.IsNullOrEmpty(data))
                    data += "\r\n";
                data += "Ошибка контрольной суммы файла!";
            }
            if (!string.IsNullOrEmpty(data))
            {
                Error_Text.Text = data;
                Error_Text.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Walks each tab's DockPanel to its second child, a ScrollViewer, then to a Grid of
        /// Borders, each holding a StackPanel. Where a StackPanel has more than one child, every
        /// TextBox in it is sized to the border width minus 16 per extra child; for example, a
        /// 300-wide border with 3 children gives 300 - 32 = 268.
        /// </summary>
        private void CorrectWidthTextBox()
        {
            if (Tab != null && Tab.Items.Count > 0)
                foreach (TabItem tag in Tab.Items)
                    if (tag != null)
                    {
                        var global_dp = tag.Content as DockPanel;
                        if (global_dp != null && global_dp.Children.Count > 1)
                        {
                            var scrollViewer = global_dp.Children[1] as ScrollViewer;
                            if (scrollViewer != null)
                            {
                                var global_grid = scrollViewer.Content as Grid;
                                if (global_grid != null)
                                {
                                    // The grid children are copied to an array before the loop
                                    // iterates over them.
                                    var borders = global_grid.Children.Cast<UIElement>().ToArray();
                                    foreach (Border border in borders)
                                    {
                                        var elements = border.Child as StackPanel;
                                        if (elements != null && elements.Children.Count > 1)
                                        {
                                            foreach (var t in elements.Children)
                                            {
                                                var tb = t as TextBox;
                                                if (tb != null)
                                                {
                                                    tb.Width = border.ActualWidth - (16 * (elements.Children.Count - 1));
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
        }

        /// <summary>
        /// Maps a WPF text alignment to Excel's horizontal alignment; any value not listed becomes
        /// center.
        /// </summary>
        private static XlHAlign SetHorizontalAlignment(TextAlignment _value)
        {
            switch (_value)
            {
                case TextAlignment.Center:
                    return XlHAlign.xlHAlignCenter;
                case TextAlignment.Left:
                    return XlHAlign.xlHAlignLeft;
                case TextAlignment.Right:
                    return XlHAlign.xlHAlignRight;
                case TextAlignment.Justify:
                    return XlHAlign.xlHAlignJustify;
                default:
                    return XlHAlign.xlHAlignCenter;
            }
        }

        /// <summary>
        /// Maps a WPF vertical alignment to Excel's; Stretch becomes xlVAlignJustify and any value
        /// not listed becomes center.
        /// </summary>
        private static XlVAlign SetVerticalAlignment(VerticalAlignment _value)
        {
            switch (_value)
            {
                case VerticalAlignment.Center:
                    return XlVAlign.xlVAlignCenter;
                case VerticalAlignment.Bottom:
                    return XlVAlign.xlVAlignBottom;
                case VerticalAlignment.Stretch:
                    return XlVAlign.xlVAlignJustify;
                case VerticalAlignment.Top:
                    return XlVAlign.xlVAlignTop;
                default:
                    return XlVAlign.xlVAlignCenter;
            }
        }
        #endregion
        
        #region ЭЛЕМЕНТЫ ИНТЕРФЕЙСА

        /// <summary>
        /// Checking only sets the cb_notvalue flag; unchecking also clears the highlight from
        /// marked cells.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            cb_notvalue = true;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            cb_notvalue = false;
            ClearNotValueBrush();
        }

        /// <summary>
        /// Only the currently shown model is cleared. In it, data cells left of the last
        /// Delta_Count_columns columns that carry IsNotValue get Color 0 and lose the flag; for
        /// example, with 10 columns and a delta of 2, columns below 8 are examined. Marks in other
        /// models stay.
        /// </summary>
        private void ClearNotValueBrush()
        {
            ReportData.Model model = GetCurrentModel();
            foreach (var cell in model.Cells.Where(o => o.IsData && o.Column < model.Columns - Delta_Count_columns && o.IsNotValue))
            {
                cell.Color = 0;
                cell.IsNotValue = false;
            }
        }
        #endregion

        /// <summary>
        /// Double-clicking the entry already displayed does nothing. A child whose report is not
        /// loaded is refused, unless it is the report's own sender entry.
        /// </summary>
        private void LB_Children_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Child child = (Child)LB_Children.SelectedItem;
            if (child == null) return;
            if (child.Name != Cur_ReportObj.Name)
            {
                if (!child.IsLoad && child.Name != ReportObj.SendingData_Sender_Name)
                    MessageBox.Show("Отсутствует отчет от выбранной организации", "Выбор подотчета", MessageBoxButton.OK, MessageBoxImage.Warning);
                else
                {
                    ClearWordDocument(); // Чистим узлы
                    Cur_ReportObj = child;
                    BindData();
                    if (Tab.Items.Count > 0)
                        Tab.SelectedIndex = 0;
                }
            }
        }

        #region Clear WordDocument
        /// <summary>
        /// For each Word model of the displayed report, finds the first tab whose header equals the
        /// sheet name and empties its rich text boxes. Word tabs hold a ScrollViewer directly,
        /// unlike the DockPanel layout used by CorrectWidthTextBox.
        /// </summary>
        private void ClearWordDocument()
        {
            foreach (ReportData.Model model in Cur_ReportObj.ReportObj.Models.Where(o => o.IsWord))
            {
                foreach (TabItem tag in Tab.Items)
                {
                    if (tag.Header.ToString() == model.SheetName)
                    {
                        var scrollViewer = tag.Content as ScrollViewer;
                        if (scrollViewer != null)
                        {
                            var grid = scrollViewer.Content as Grid;
                            if (grid != null) ClearWordDocument(grid);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Each RichTextBox inside a Border gets a new empty FlowDocument. Grids nested in Borders
        /// are cleared recursively, and all other elements are ignored.
        /// </summary>
        private void ClearWordDocument(Grid _grid)
        {
            foreach (var child in _grid.Children)
            {
                var border = child as Border;
                if (border != null)
                {
                    var richTextBox = border.Child as RichTextBox;
                    if (richTextBox != null)
                        richTextBox.Document = new FlowDocument();
                    else
                    {
                        var grid = border.Child as Grid;
                        if (grid != null) ClearWordDocument(grid);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns null rather than an empty sequence when the members file is absent, so callers
        /// must handle null.
        /// </summary>
        private static IEnumerable<OrgMember> GetOrgMembers()
        {
            return File.Exists(ConfigHelper.OrgMembersFileName) ? OrgMember.LoadFromFile(ConfigHelper.OrgMembersFileName) : null;
        }

        /// <summary>
        /// Builds a request, sent from the current organization to the up-level organization, for
        /// permission to treat the selected member's report as empty for this template revision,
        /// year and interval. A dialog then chooses between sending it as a file and recording an
        /// answer already given by phone.
        /// </summary>
        private void createRequestOnEmptyReport(Child _selectedMember)
        {
            PermissionOnEmptyRequest data = new PermissionOnEmptyRequest
            {
                CreationDate = DateTime.Now

            };
            data.Id = Guid.NewGuid();
            data.CodeFrom = CurrentUser.Instance.Code;
            data.NameFrom = CurrentUser.Instance.OrganizationName;
            data.IdFrom = CurrentUser.Instance.IdOrganization;
            data.NameTo = UpLevelUser.Instance.OrganizationName;
            data.IdTo = UpLevelUser.Instance.IdOrganization;
            data.CodeTo = UpLevelUser.Instance.Code;
            data.CodeTemplate = ReportObj.Models_Code;
            data.RevisionTemplate = ReportObj.Models_Revision;
            // int.Parse throws a FormatException if Properties_Year is not a whole number.
            data.Year = int.Parse(ReportObj.Properties_Year);
            data.MemberCode = _selectedMember.Code;
            data.MemberName = _selectedMember.Name;
            // This uses the same interval mapping as the template update: First is the day, Second
            // is the month, and the Delta sign selects IsDayUsed or IsDeltaUsed.
            data.Interval = new Converter.ExcelConvert.Interval
            {
                Start = new Converter.ExcelConvert.Start { Day = ReportObj.Interval.Start.First, Month = ReportObj.Interval.Start.Second },
                End = new Converter.ExcelConvert.End { Day = ReportObj.Interval.End.First, Month = ReportObj.Interval.End.Second },
                Key = ReportObj.Interval.Key.ToString(),
                Name = ReportObj.Interval.Name,
                Present = new Converter.ExcelConvert.Present { Day = ReportObj.Interval.Present.First, Delta = ReportObj.Interval.Delta, IsDayUsed = ReportObj.Interval.Delta == 0, IsDeltaUsed = ReportObj.Interval.Delta > 0, Month = ReportObj.Interval.Present.Second },
                PrevKey = ReportObj.Interval.PrevKey.ToString()
            };
            var wnd = new RequestOnEmptyReportWindow();
            wnd.ViewModel = new RequestOnEmptyReportViewModel(wnd, data);
            wnd.Owner = this;
            wnd.ShowDialog();
            // Cancel returns before anything is stored; any other result continues.
            if (wnd.ViewModel.DialogResult == MessageBoxResult.Cancel)
                return;
            if (wnd.ViewModel.IsUseFile)
            {
                // tempfn is only the path shown to the user, built from the same folder passed to
                // SaveToFile and the request's FileName.
                var fn = data.FileName;
                var tempfn = Path.Combine(ConfigHelper.OutgoingUpLevelFolder, fn);
                data.SaveToFile(ConfigHelper.OutgoingUpLevelFolder);
                LocalStorage.Storage.Instance.PermissionOnEmptyRequests.Send.Add(data);      
                LocalStorage.Storage.Instance.Save();
                MessageBoxWindow.Show(this,
                                      string.Format(
                                          "Сформирован файл\r\n\"{0}\".\r\n\r\nДанный файл нужно отправить по почте в организацию \"{1}\" для завершения операции.", tempfn, data.NameTo),
                                      "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, tempfn);
            }
            else
            {
                // For a phone answer, a response is built from the request with the code typed in
                // the dialog, a fixed description and the addressee's name as Author. It is stored
                // in Receive as if it had been received.
                var res = PermissionOnEmptyResponse.CreateFromRequest(data);
                res.Kod = wnd.ViewModel.Kod;
                res.Description = "Ответ по телефону";
                res.Author = data.NameTo;
                LocalStorage.Storage.Instance.PermissionOnEmptyRequests.Send.Add(data);
                LocalStorage.Storage.Instance.PermissionOnEmptyResponses.Receive.Add(res);
                LocalStorage.Storage.Instance.Save();
                // The code and comment are copied onto the Child so the list can show them;
                // Image_MouseDown reads the comment back from there.
                _selectedMember.PermissionOnEmptyCode = res.Kod;
                _selectedMember.PermissionOnEmptyComment = res.Description;
                IsChange = true;
                MessageBoxWindow.Show(this,
                                      string.Format(
                                          "Ответ принят успешно"), "MonitoringInput",
                                      MessageBoxButton.OK, MessageBoxImage.Information);
            }
            
        }

        /// <summary>
        /// Sends the request for the selected child; if nothing suitable is selected, nothing
        /// happens.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var item = LB_Children.SelectedItem as Child;
            if (item == null) return;
            createRequestOnEmptyReport(item);
            e.Handled = true;
        }

        /// <summary>
        /// Hides the send button once every child is loaded. The command is enabled only when the
        /// selected entry is past the first and its report is not loaded; in every other case
        /// CanExecute stays false.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ReportObj.Children.All(o => o.IsLoad))
            {
                btnSendRequestAboutEmptyReport.Visibility = Visibility.Collapsed;
            }
            if (LB_Children != null && LB_Children.SelectedIndex > 0)
            {
                var val = LB_Children.SelectedItem as Child;
                if (val != null)
                {
                    e.CanExecute = !val.IsLoad;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// The clicked image's DataContext is the Child whose permission comment is shown.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var c = (Child) ((Image) sender).DataContext;
            MessageBox.Show(c.PermissionOnEmptyComment, "Комментарий к разрешению", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
