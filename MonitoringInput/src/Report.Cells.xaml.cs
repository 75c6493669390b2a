/*
 * Builds the report grid's cells as WPF elements and drives their keyboard and focus behaviour.
 * AddCell picks a TextBlock or a TextBox for each cell. Read-only previous-period cells find the
 * newest matching saved report through GetActualFileName and FindReportObj, which caches loaded
 * reports in SourceReportObj, and copy a value out of it. Editable cells go through AddTextBox,
 * which binds the box to its cell, registers it in AllTextBoxs and hooks the handlers. The
 * handlers switch a cell between view mode (IsNotEdit true) and edit mode, move focus between
 * neighbouring TextBoxes and highlight the focused row, while the shared error and error_str
 * fields keep only the first previous-period failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ReportData;
using System.Xml.Linq;
using System.IO;
using Utils;
using Monitoring.Common.Dialogs;
using Wintellect.PowerCollections;

namespace MonitoringInput
{
    /// <summary>
    /// Логика взаимодействия для Report.xaml
    /// </summary>
    public partial class ReportWindow : Window
    {
        /// <summary>
        /// Builds one bordered grid element for a cell and places it by the cell's row, column and
        /// spans. The border's Tag carries _modelIndex, and every inner control gets the same Tag. Readonly
        /// cells become a TextBlock and editable ones a TextBox. Previous-period cells that fail to
        /// resolve fall back to a TextBox. Notes add an info icon beside the content.
        /// </summary>
        private void AddCell(Grid _grid, Model _model, Cell _cell, int _modelIndex)
        {
            var border = new Border()
                {
                    BorderThickness = new Thickness(1),
                    BorderBrush = new SolidColorBrush(Colors.Black),
                    Tag = _modelIndex
                };
            // The border's background follows the cell's Background only for styled cells, so the
            // row highlight set in element_GotFocus shows on a cell's border only when that cell
            // has a Style.
            if (_cell.Style != null)
            {
                var bind1 = new Binding("Background")
                {
                    Source = _cell,
                    Mode = BindingMode.OneWay
                };
                border.SetBinding(Border.BackgroundProperty, bind1);
            }
            UIElement element = null;

            if (_cell.IsReadonly)
            {
                element = new TextBlock{Tag = _modelIndex};
                if (_cell.Style != null)
                    ((TextBlock)element).Style = _cell.Style.Style;
                ((TextBlock)element).Margin = new Thickness(1);

                // The formula, previous-period and HeaderRef logic runs only when this window's
                // report has the same model GUID as the current report object. Otherwise the
                // simpler branch below only shows the stored values.
                if (ReportObj.Models_GUID == Cur_ReportObj.ReportObj.Models_GUID)
                {
                    if (_cell.Formula != null)
                    {
                        // CONCATENATE formulas are not evaluated here. The cell is queued in
                        // addBinding together with its model, and the TextBlock shows whatever
                        // ends up in cell.Value through a one-way binding.
                        if (_cell.Formula.StartsWith("=CONCATENATE("))
                        {
                            addBinding.Add(new Bind(_cell, _cell.Formula, _model));
                            var bind = new Binding("Value")
                                {
                                    Source = _cell,
                                    Mode = BindingMode.OneWay
                                };
                            ((TextBlock)element).SetBinding(TextBlock.TextProperty, bind);
                        }
                        else if (_cell.IsPrevPeriod) // должен быть только = на другой файл если IsPrevPeriod, плюс в имени файла будет предыдущий период
                        {
                            // With no Interval nothing is resolved, and the TextBlock stays empty
                            // unless the shared error flag sends the cell to the TextBox fallback
                            // below.
                            if (Cur_ReportObj.ReportObj.Interval != null)
                            {
                                // Strips the wrapper from a formula shaped like
                                // =HYPERLINK({id}R5C3), which leaves {id}R5C3. The id is then the
                                // text between the braces, and the cell reference is the rest.
                                var hyperlink = _cell.Formula.Replace("=HYPERLINK(", "").TrimEnd(')');
                                if (hyperlink.StartsWith("{"))
                                {
                                    var id = hyperlink.Substring(1, hyperlink.IndexOf('}') - 1);
                                    // A template id means the reference points back at this
                                    // report's own model. In that case the name, revision and
                                    // sheet come from the current report object instead of from a
                                    // source entry.
                                    bool isTemplate = id == Cur_ReportObj.ReportObj.Models_GUID_Template.ToString();
                                    var source = Cur_ReportObj.ReportObj.GetSourceById(id);
                                    if (source != null || isTemplate)
                                    {
                                        // имя файла за предыдщий период
                                        string file_name;
                                        string file_rev;
                                        string sheetName;
                                        if (isTemplate)
                                        {
                                            file_name = Cur_ReportObj.ReportObj.Models_Name;
                                            file_rev = Cur_ReportObj.ReportObj.Models_Revision;
                                            sheetName = _model.SheetName;
                                        }
                                        else
                                        {
                                            // The first part of the source names the referenced
                                            // file. A known extension is removed, and an optional
                                            // $ separator splits name from revision, so name$rev
                                            // gives name and rev. Without a $ the current revision
                                            // is used.
                                            var value = source.Parts[0].Value;
                                            if (value.EndsWith(".mrpt"))
                                                value = value.Replace(".mrpt", "");
                                            else if (value.EndsWith(".xls"))
                                                value = value.Replace(".xls", "");
                                            else if (value.EndsWith(".xlsx"))
                                                value = value.Replace(".xlsx", "");
                                            if (value.Contains("$"))
                                            {
                                                var arr = value.Split('$');
                                                file_name = arr[0];
                                                file_rev = arr[1];
                                            }
                                            else
                                            {
                                                file_name = value;
                                                file_rev = Cur_ReportObj.ReportObj.Models_Revision;
                                            }
                                            // Takes the sheet name from the source's SheetNames
                                            // entry whose id matches this id, ignoring case.
                                            sheetName = source.SheetNames.FirstOrDefault(s => s.Second.First.ToString().ToLower() == id.ToLower()).First;
                                        }
                                        // The target is the same period one year earlier, so the
                                        // year is decremented before GetPeriod builds the period
                                        // text.
                                        var year = Cur_ReportObj.ReportObj.Properties_Year.ToInt() - 1;
                                        // The mask matches files named
                                        // name$rev$sender$period$<anything>.rptm.
                                        // GetActualFileName later sorts on the segment that the *
                                        // matches.
                                        var mask =
                                            string.Format(
                                                "{0}${1}${2}${3}$*{4}",
                                                file_name,
                                                file_rev,
                                                Cur_ReportObj.ReportObj.SendingData_Sender_Code,
                                                ReportData.ReportObj.GetPeriod(year.ToString(), Cur_ReportObj.ReportObj.Interval), // найдем последний отчет за этот период
                                                ".rptm");
                                        // Null means no file under the save directory matched the
                                        // mask, which is reported below as a missing file.
                                        var full_file_name = GetActualFileName(mask);
                                        if (full_file_name != null)
                                        {
                                            // Loading the other report and resolving the reference
                                            // can throw. Any exception is turned into the first
                                            // recorded error, so a single bad file does not stop
                                            // the grid from being built.
                                            try
                                            {
                                                var aroundReportObj = FindReportObj(full_file_name);
                                                var cel = hyperlink.Substring(hyperlink.IndexOf('}') + 1);
                                                // Only references in R-notation are resolved. For
                                                // any other reference the TextBlock stays empty with
                                                // no binding.
                                                if (cel.StartsWith("R"))
                                                {
                                                    // From the comparison below, First holds the row and
                                                    // Second holds the column of the referenced cell.
                                                    var row_column = FindRowAndColumn(cel, _cell);
                                                    var m = aroundReportObj.Models.FirstOrDefault(o => o.SheetName == sheetName);
                                                    if (m != null)
                                                    {
                                                        var cell = m.Cells.FirstOrDefault(o => o.Row == row_column.First && o.Column == row_column.Second);
                                                        if (cell == null)
                                                        {
                                                            // Each failure branch writes error_str only while
                                                            // error is still false, so the message shown is the
                                                            // one from the first cell that failed.
                                                            if (!error)
                                                            {
                                                                error_str = "Ошибка при открытии файла отчета за аналогичный период: не найдена ячейка";
                                                                error = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // The value is copied once from the other report
                                                            // into this cell. The binding then shows it through
                                                            // ValueConverter, right-aligned like the numeric
                                                            // TextBoxes.
                                                            _cell.Value = cell.Value;
                                                            var bind = new Binding("Value")
                                                            {
                                                                Source = _cell,
                                                                Mode = BindingMode.OneWay,
                                                                Converter = new ValueConverter()
                                                            };
                                                            ((TextBlock)element).SetBinding(TextBlock.TextProperty, bind);
                                                            ((TextBlock)element).TextAlignment = TextAlignment.Right;
                                                            ((TextBlock)element).Margin = new Thickness(0, 0, 5, 0);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (!error)
                                                        {
                                                            error_str = "Ошибка при открытии файла отчета за аналогичный период: не найден лист";
                                                            error = true;    
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                if (!error)
                                                {
                                                    error_str = string.Format("Ошибка при открытии файла отчета за аналогичный период: {0}", e.Message);
                                                    error = true;    
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (!error)
                                            {
                                                error_str = "Не найден файл за аналогичный период!";
                                                error = true;    
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // не найден ресурс
                                        if (!error)
                                        {
                                            error_str = "Не найден ресурс!";
                                            error = true;    
                                        }
                                    }
                                }
                            }
                            // This method sets error but never clears it. A failure recorded for
                            // an earlier cell therefore also turns this cell into an
                            // editable-looking TextBox fallback for as long as the flag stays set.
                            if (error)
                                element = AddTextBox(border, _cell, _modelIndex);
                        }
                    }
                    else if (_cell.Values.Count > 1)
                    {
                        foreach (var val in _cell.Values)
                        {
                            // A new Style based on the cell's style is made for each value, so the
                            // changes UpdateStyle makes for one value never touch the shared cell
                            // style. Each value becomes its own Span inside the TextBlock.
                            var style = _cell.Style != null ? new Style(_cell.Style.Style.TargetType, _cell.Style.Style) : new Style();
                            UpdateStyle(style, val);
                            var txt = new Span();
                            txt.Inlines.Add(val.Value);
                            txt.Style = style;
                            ((TextBlock)element).Inlines.Add(txt);
                        }
                    }
                    else if (_cell.Values.Count == 1)
                    {
                        var style = _cell.Style != null ? new Style(_cell.Style.Style.TargetType, _cell.Style.Style) : new Style(); 
                        UpdateStyle(style, _cell.Values[0]);
                        ((TextBlock)element).Style = style;
                        // With a HeaderRef, the text is not taken from Values. Instead a
                        // PASTE(Property:...) formula is queued in addBinding, and the TextBlock
                        // is bound to the cell's Value, which that formula fills.
                        if (string.IsNullOrEmpty(_cell.HeaderRef))
                            ((TextBlock)element).Text = _cell.Values[0].Value;
                        else
                        {
                            addBinding.Add(new Bind(_cell, string.Format("=PASTE(Property:{0})", _cell.HeaderRef), _model));     
                            var bind = new Binding("Value")
                                {
                                    Source = _cell,
                                    Mode = BindingMode.OneWay
                                };
                            ((TextBlock) element).SetBinding(TextBlock.TextProperty, bind);
                        }
                    }
                }
                else // если readonly но другие отчеты (сводные)
                {
                    // In other reports a previous-period cell is not resolved at all and becomes a
                    // bound TextBox straight away.
                    if (_cell.IsPrevPeriod)
                        element = AddTextBox(border, _cell, _modelIndex);
                    else if (_cell.Values.Count > 1)
                    {
                        foreach (var val in _cell.Values)
                        {
                            var style = _cell.Style != null ? new Style(_cell.Style.Style.TargetType, _cell.Style.Style) : new Style();
                            UpdateStyle(style, val);
                            var txt = new Span();
                            txt.Inlines.Add(val.Value);
                            txt.Style = style;
                            ((TextBlock)element).Inlines.Add(txt);
                        }
                    }
                    else if (_cell.Values.Count == 1)
                    {
                        var style = _cell.Style != null ? new Style(_cell.Style.Style.TargetType, _cell.Style.Style) : new Style(); 
                        UpdateStyle(style, _cell.Values[0]);
                        ((TextBlock)element).Style = style;
                        ((TextBlock)element).Text = _cell.Values[0].Value;
                    }
                    else if (_cell.Value != null)
                        ((TextBlock) element).Text = _cell.Value;
                }
            }
            else
            {
                // Editable cells always become a TextBox built by AddTextBox. When the cell has a
                // comment, AddTextBox returns a StackPanel that holds the box.
                element = AddTextBox(border, _cell, _modelIndex);
            }
            // With notes, AddInfo sets the border's child itself. Without notes the element is
            // placed directly in the border, which is harmless when AddTextBox has already done
            // the same.
            if (_cell.Notes != null)
            {
                AddInfo(border, element, _cell.Notes);
            }
            else
                border.Child = element;
            
            // Row, column and spans come straight from the cell, so merged cells cover several
            // grid tracks.
            Grid.SetRow(border, _cell.Row);
            Grid.SetColumn(border, _cell.Column);
            Grid.SetRowSpan(border, _cell.RowSpan);
            Grid.SetColumnSpan(border, _cell.ColumnSpan);
            _grid.Children.Add(border);
        }

        /// <summary>
        /// Shows the cell's notes as a 16x16 info icon whose tooltip joins every note value with no
        /// separator. The icon is appended to an existing StackPanel, which is the commented
        /// TextBox case, or else the element and the icon are wrapped in a new horizontal
        /// StackPanel that becomes the border's child.
        /// </summary>
        private void AddInfo(Border _border, UIElement _element, List<Cell_Value> _notes)
        {
            var image = new Image
                {
                    Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("images/Info32.png", UriKind.Relative)),
                    Width = 16,
                    Height = 16,
                    ToolTip = _notes.Aggregate("", (current, note) => current + note.Value)
                };
            var stackPanel = _element as StackPanel;
            if (stackPanel != null)
                stackPanel.Children.Add(image);
            else
            {
                stackPanel = new StackPanel { Orientation = Orientation.Horizontal };
                _border.Child = stackPanel;
                stackPanel.Children.Add(_element);
                stackPanel.Children.Add(image);
            }
        }

        /// <summary>
        /// Picks one saved report among the files under Config_SaveDirReport and its subdirectories
        /// that match the mask, or returns null if none match. Files are ordered by their fifth $
        /// segment, descending. The first file whose loaded report reports IsSuccess wins, and if
        /// none does, the first file in that order is returned.
        /// </summary>
        private string GetActualFileName(string _file_name)
        {
            string[] arr = Directory.GetFiles(ReportData.ReportObj.Config_SaveDirReport, _file_name, SearchOption.AllDirectories);
            if (arr.Length == 0)
                return null;
            var last = "";
            var dates_file_name = new List<Pair<string,string>>();
            foreach (var a in arr)
            {
                // Index 4 is the segment after the period, which is what the mask's * matched.
                // Files are compared on it as plain strings.
                var arr1 = a.Replace(".rptm", "").Split('$');
                dates_file_name.Add(new Pair<string, string>(a, arr1[4]));
            }

            // An empty segment is replaced by a fixed maximum string, so such files sort ahead of
            // every other file.
            foreach (var d in dates_file_name.OrderByDescending(o => o.Second == "" ? "99991231235959" : o.Second)) // пустую дату ставим максимальную
            {
                if (last == "") // если ничего не найдено, то возвращаем последнее
                    last = d.First;
                // Loading goes through FindReportObj, so every file checked here is cached in
                // SourceReportObj and reused when AddCell loads the chosen file.
                var obj = FindReportObj(d.First);
                if (obj.IsSuccess)
                {
                    last = d.First;
                    break;    
                }
            }
            return last;
        }

        /// <summary>
        /// Same selection as GetActualFileName, for callers without a window. Each candidate is
        /// loaded through a new ReportObjLocal and nothing is cached in SourceReportObj.
        /// </summary>
        public static string GetActualFileNameStatic(string _file_name)
        {
            string[] arr = Directory.GetFiles(ReportData.ReportObj.Config_SaveDirReport, _file_name, SearchOption.AllDirectories);
            if (arr.Length == 0)
                return null;
            var last = "";
            var dates_file_name = new List<Pair<string, string>>();
            foreach (var a in arr)
            {
                var arr1 = a.Replace(".rptm", "").Split('$');
                dates_file_name.Add(new Pair<string, string>(a, arr1[4]));
            }

            foreach (var d in dates_file_name.OrderByDescending(o => o.Second == "" ? "99991231235959" : o.Second)) // пустую дату ставим максимальную
            {
                if (last == "") // если ничего не найдено, то возвращаем последнее
                    last = d.First;
                var obj = new ReportObjLocal(d.First).ro;
                if (obj.IsSuccess)
                {
                    last = d.First;
                    break;
                }
            }
            return last;
        }

        /// <summary>
        /// Turns the border light blue and builds a TextBox bound to the cell. Value is two-way
        /// through ValueConverter, while Color, Tooltip and IsNotEdit are one-way and drive the
        /// background, tooltip and read-only state.
        /// </summary>
        private UIElement AddTextBox(Border _border, Cell _cell, int _modelIndex)
        {
            _border.BorderBrush = new SolidColorBrush(Colors.LightBlue);
            var textBox = new TextBox{Tag = _modelIndex};
            var bind = new Binding("Value")
                {
                    Source = _cell,
                    Mode = BindingMode.TwoWay,
                    Converter = new ValueConverter()
                };
            textBox.SetBinding(TextBox.TextProperty, bind);

            bind = new Binding("Color")
                {
                    Source = _cell,
                    Mode = BindingMode.OneWay,
                    Converter = new ColorConverter()
                };
            textBox.SetBinding(Control.BackgroundProperty, bind);
            bind = new Binding("Tooltip")
                {
                    Source = _cell,
                    Mode = BindingMode.OneWay,
                };
            textBox.SetBinding(ToolTipProperty, bind);
            bind = new Binding("IsNotEdit")
                {
                    Source = _cell,
                    Mode = BindingMode.OneWay,
                };
            textBox.SetBinding(TextBoxBase.IsReadOnlyProperty, bind);
            textBox.TextAlignment = TextAlignment.Right;
            textBox.GotFocus += element_GotFocus;
            textBox.LostFocus += element_LostFocus;
            // The box stays editable only if the report has no children, IsValidFile is true,
            // IsSuccess is false and IsUserReport is Visible. Any other combination makes it
            // permanently read-only.
            var isReadOnly = ReportObj.Children.Count > 0 || !(ReportObj.IsValidFile && !ReportObj.IsSuccess) || IsUserReport != Visibility.Visible;
            // Setting IsReadOnly locally replaces the IsNotEdit binding above, so these boxes stay
            // read-only whatever mode the cell is in. They also get none of the editing key and
            // mouse handlers.
            if (isReadOnly)
                textBox.IsReadOnly = true;
            else
            {
                textBox.PreviewKeyDown += element_PreviewKeyDown;
                textBox.PreviewMouseDown += element_PreviewMouseDown;
                textBox.KeyDown += element_KeyDown;    
            }
            
            // The cell's property changes are routed to d_PropertyChanged, and the cell is mapped
            // to its TextBox. The navigation code in element_PreviewKeyDown depends on that
            // mapping.
            _cell.PropertyChanged += d_PropertyChanged;

            AllTextBoxs.Add(_cell, textBox);

            // The help icon goes at index 0 and the TextBox at index 1. ImOnMouseDown and
            // RemoveStackPanel rely on this order, and AddInfo may later append an info icon at
            // index 2.
            if (!string.IsNullOrEmpty(_cell.Comment))
            {
                var image = new Image
                    {
                        Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("images/Help32.png", UriKind.Relative)),
                        Width = 16,
                        Height = 16,
                        ToolTip = _cell.Comment
                    };
                image.MouseDown += ImOnMouseDown;
                var stackPanel = new StackPanel { Orientation = Orientation.Horizontal };
                _border.Child = stackPanel;
                stackPanel.Children.Add(image);
                stackPanel.Children.Add(textBox);
                return stackPanel;
            }
            return textBox;
        }

        /// <summary>
        /// Clicking the help icon opens the comment dialog modally and writes its result back to
        /// the cell. A non-empty comment refreshes the tooltip, while an empty one removes the icon
        /// from the layout.
        /// </summary>
        private void ImOnMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            var image = (Image)sender;
            var stackPanel = (StackPanel)image.Parent;
            var tx = (TextBox)stackPanel.Children[1];
            var cell = GetCurCell(tx, false);
            var comment = new AddComment(cell.Comment ?? "");
            comment.ShowDialog();
            cell.Comment = comment.Value;
            if (!string.IsNullOrEmpty(cell.Comment))
                image.ToolTip = cell.Comment;
            else
            {
                RemoveStackPanel(stackPanel.Parent as Border);
            }
        }

        /// <summary>
        /// Reads the TextBox from index 1 before changing anything. With three children (help icon,
        /// box and info icon) only the help icon is removed and the box shrinks by the 16 pixels
        /// the remaining icon uses. Otherwise the box is unwrapped back into the border at the
        /// border's full width.
        /// </summary>
        private void RemoveStackPanel(Border _border)
        {
            if (_border != null)
            {
                var stackPanel = (StackPanel) _border.Child;
                var tx = (TextBox) stackPanel.Children[1];
                if (stackPanel.Children.Count > 2)
                {
                    var image = stackPanel.Children[0] as Image;
                    if(image != null)
                        stackPanel.Children.Remove(image);
                    tx.Width = _border.ActualWidth - 16;
                }
                else
                {
                    stackPanel.Children.Remove(tx);
                    _border.Child = tx;
                    tx.Width = _border.ActualWidth;
                }
            } 
        }

        /// <summary>
        /// Navigation and mode keys are left to element_PreviewKeyDown. Any other key pressed in
        /// view mode switches the cell to edit mode and selects all the text.
        /// </summary>
        private void element_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Return || e.Key == Key.Escape || e.Key == Key.F2)
                return;

            var tx = (TextBox) sender;
            var cell = GetCurCell(tx, false);
            if (cell.IsNotEdit)
            {
                cell.IsNotEdit = false; // переключим в режим редактирования
                tx.Select(0, tx.Text.Length);
            }
        }

        /// <summary>
        /// A click on a cell that already has focus enters edit mode and reloads the text from
        /// cell.Value, bypassing ValueConverter.
        /// </summary>
        private void element_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var tx = (TextBox)sender;
            var cell = GetCurCell(tx, false);
            if (cell != null && cell.IsSelect)
            {
                cell.IsNotEdit = false;
                tx.Text = cell.Value;
            }
        }

        /// <summary>
        /// Only the listed keys are handled, and the event is never marked handled, so the TextBox
        /// still gets the key too. Up and Down move in either mode, while Left, Right and Delete
        /// act only in view mode.
        /// </summary>
        private void element_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Return || e.Key == Key.Escape || e.Key == Key.F2 || e.Key == Key.Delete)
            {
                var tx = (TextBox)sender;
                var cur_cell = GetCurCell(tx, false);
                var model = GetCurrentModel();

                if (cur_cell != null && model != null)
                {
                    var step = 1;
                    switch (e.Key)
                    {
                        // Return behaves like Down and moves focus to the cell directly below in
                        // the same column, but only if that cell has a TextBox.
                        case Key.Return:
                        case Key.Down:
                            var cell_down = model.Cells.FirstOrDefault(o => o.Row == cur_cell.Row + 1 && o.Column == cur_cell.Column);
                            if (cell_down != null && AllTextBoxs.ContainsKey(cell_down))
                            {
                                var element = AllTextBoxs[cell_down];
                                if (element != null)
                                    element.Focus();
                            }
                            break;
                        case Key.Up:
                            var cell_up = model.Cells.FirstOrDefault(o => o.Row == cur_cell.Row - 1 && o.Column == cur_cell.Column);
                            if (cell_up != null && AllTextBoxs.ContainsKey(cell_up))
                            {
                                var element = AllTextBoxs[cell_up];
                                if (element != null)
                                    element.Focus();
                            }
                            break;
                        // Up to four columns to the left are tried, so the search skips cells that
                        // have no TextBox. From column 3, for example, columns 2, 1, 0 and -1 are
                        // tried. Setting step to 5 ends the loop after the first hit.
                        case Key.Left:
                            if (cur_cell.IsNotEdit)
                                while (step < 5)
                                {
                                    var cell_left = model.Cells.FirstOrDefault(o => o.Row == cur_cell.Row && o.Column == cur_cell.Column - step);
                                    if (cell_left != null && AllTextBoxs.ContainsKey(cell_left))
                                    {
                                        var element = AllTextBoxs[cell_left];
                                        if (element != null)
                                        {
                                            step = 5;
                                            element.Focus();
                                        }
                                    }
                                    step++;
                                }
                            break;
                        // Mirrors the Left case, trying up to four columns to the right.
                        case Key.Right:
                            if (cur_cell.IsNotEdit)
                                while (step < 5)
                                {
                                    var cell_right = model.Cells.FirstOrDefault(o => o.Row == cur_cell.Row && o.Column == cur_cell.Column + step);
                                    if (cell_right != null && AllTextBoxs.ContainsKey(cell_right))
                                    {
                                        var element = AllTextBoxs[cell_right];
                                        if (element != null)
                                        {
                                            step = 5;
                                            element.Focus();
                                        }
                                    }
                                    step++;
                                }
                            break;
                        case Key.Escape:
                            if (!cur_cell.IsNotEdit)
                            {
                                // Escape in edit mode discards the typed text by pulling the
                                // cell's value back into the box, then returns the cell to view
                                // mode.
                                var be = tx.GetBindingExpression(TextBox.TextProperty);
                                be.UpdateTarget();
                                cur_cell.IsNotEdit = true;
                            }
                            break;
                        // F2 enters edit mode with the raw value and the caret at the start,
                        // without selecting anything.
                        case Key.F2:
                            cur_cell.IsNotEdit = false;
                            tx.Text = cur_cell.Value;
                            tx.Select(0, 0);
                            break;
                        // Delete in view mode clears the whole cell value. In edit mode the key is
                        // left to the TextBox.
                        case Key.Delete:
                            if(cur_cell.IsNotEdit)
                                cur_cell.Value = "";
                            break;
                            
                    }
                }
            }
        }

        /// <summary>
        /// Leaving a cell returns it to view mode, clears its selection and restores its style
        /// background (null without one). The other single-row cells in the same row get the same
        /// reset, undoing the highlight set in element_GotFocus.
        /// </summary>
        private void element_LostFocus(object sender, RoutedEventArgs e)
        {
            var cur_cell = GetCurCell((TextBox)sender, false);
            if (cur_cell != null)
            {
                cur_cell.IsNotEdit = true; // выход с ячейки - снова режим просмотра
                cur_cell.IsSelect = false;
                cur_cell.Background = cur_cell.Style != null && cur_cell.Style.Background != null 
                    ? cur_cell.Style.Background.Clone() : null;

                // очистим интановленую подсветку
                var model = (Model)cur_cell.owner;
                if (model != null)
                {
                    foreach (var cell in model.Cells.Where(o => o.Row == cur_cell.Row && o.RowSpan == 1 && o.Column != cur_cell.Column))
                    {
                        cell.IsSelects = false;
                        cell.Background = cell.Style != null && cell.Style.Background != null 
                            ? cell.Style.Background.Clone() : null;
                    }
                }
            }
        }

        /// <summary>
        /// Entering a cell marks it selected, resets its Color to 0 and paints it light gray. The
        /// other single-row cells in the row get a paler gray, ARGB(235,235,235,235), so the active
        /// row stands out.
        /// </summary>
        private void element_GotFocus(object sender, RoutedEventArgs e)
        {
            var cur_cell = GetCurCell(false);
            if (cur_cell != null)
            {
                cur_cell.IsSelect = true; // поставим на ячейку признак что она в фокусе ввода
                cur_cell.Color = 0;
                cur_cell.Background = new SolidColorBrush(Colors.LightGray);

                // подсветим всю строку чтоб видно было активную
                var model = GetCurrentModel();
                if (model != null)
                {
                    foreach (var cell in model.Cells.Where(o => o.Row == cur_cell.Row && o.RowSpan == 1 && o.Column != cur_cell.Column))
                    {
                        cell.IsSelects = true;
                        cell.Background = new SolidColorBrush(Color.FromArgb(235, 235, 235, 235));    
                    }
                }
            }
        }


        /// <summary>
        /// Returns the cached report for a path, or loads it with ReportObjLocal and caches it
        /// under that path. Later calls for the same path return the same object without reading
        /// the file again.
        /// </summary>
        private ReportObj FindReportObj(string full_f_name)
        {
            if (SourceReportObj.ContainsKey(full_f_name))
                return SourceReportObj[full_f_name];
            var ins = new ReportObjLocal(full_f_name).ro;
            SourceReportObj.Add(full_f_name, ins);
            return ins;
        }

    }
}
