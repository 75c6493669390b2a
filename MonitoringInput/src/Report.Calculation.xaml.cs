/*
 * Re-evaluates the open report's cells on a timer and handles some window events. RefreshTime
 * loops on a worker thread and calls Calculation about once a second. Calculation marshals all of
 * its work onto the UI dispatcher and handles each non-Word model in phases. It evaluates
 * conditional-formatting rules, then runs excess and increment checks against a previous-period
 * report, then marks empty cells, clears stale colors and fills header references. After the
 * models it publishes Constraints and recomputes bound cells. Several caches are kept across
 * passes: conditional_cash, formulas_cash, actualFileNames_cash and Tool_Tips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

using ReportData;

namespace MonitoringInput
{
    public partial class ReportWindow : Window
    {
        /// <summary>
        /// For each font attribute of the cell value that is non-null, this overwrites the style's
        /// existing setter for that property or appends a new one. Null attributes leave the style
        /// as it is. Each lambda casts every setter to Setter, so the style is expected to hold
        /// only Setter entries.
        /// </summary>
        private void UpdateStyle(System.Windows.Style _cell_style, ReportData.Cell_Value _cellValue)
        {
            if (_cellValue.Font_Color != null)
            {
                SetterBase s = _cell_style.Setters.FirstOrDefault(o => ((Setter)o).Property == TextBlock.ForegroundProperty);
                if (s != null)
                    ((Setter)s).Value = _cellValue.Font_Color;
                else
                    _cell_style.Setters.Add(new Setter(TextBlock.ForegroundProperty, _cellValue.Font_Color));
            }

            if (_cellValue.Font_IsBold != null)
            {
                SetterBase s = _cell_style.Setters.FirstOrDefault(o => ((Setter)o).Property == TextBlock.FontWeightProperty);
                if (s != null)
                    ((Setter)s).Value = _cellValue.Font_IsBold.Value ? FontWeights.Bold : FontWeights.Normal;
                else
                    _cell_style.Setters.Add(new Setter(TextBlock.FontWeightProperty, _cellValue.Font_IsBold.Value ? FontWeights.Bold : FontWeights.Normal));
            }

            if (_cellValue.Font_Size != null)
            {
                SetterBase s = _cell_style.Setters.FirstOrDefault(o => ((Setter)o).Property == TextBlock.FontSizeProperty);
                if (s != null)
                    ((Setter)s).Value = _cellValue.Font_Size;
                else
                    _cell_style.Setters.Add(new Setter(TextBlock.FontSizeProperty, _cellValue.Font_Size));
            }

            // Underline is the only attribute whose false value removes the setter instead of
            // storing a normal value. When it is false and no setter exists, nothing changes.
            if (_cellValue.Font_IsUnderline != null)
            {
                SetterBase s = _cell_style.Setters.FirstOrDefault(o => ((Setter)o).Property == TextBlock.TextDecorationsProperty);
                if (s != null)
                {
                    if (_cellValue.Font_IsUnderline.Value)
                        ((Setter)s).Value = TextDecorations.Underline;
                    else
                        _cell_style.Setters.Remove(s);
                }
                else
                    if (_cellValue.Font_IsUnderline.Value)
                        _cell_style.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, TextDecorations.Underline));
            }

            if (_cellValue.Font_IsItalic != null)
            {
                SetterBase s = _cell_style.Setters.FirstOrDefault(o => ((Setter)o).Property == TextBlock.FontStyleProperty);
                if (s != null)
                    ((Setter)s).Value = _cellValue.Font_IsItalic.Value ? FontStyles.Italic : FontStyles.Normal;
                else
                    _cell_style.Setters.Add(new Setter(TextBlock.FontStyleProperty, _cellValue.Font_IsItalic.Value ? FontStyles.Italic : FontStyles.Normal));
            }
        }

        /// <summary>
        /// Runs on the thread that Window_Closing aborts through timerefresh. A
        /// ThreadAbortException is caught, but the runtime raises it again at the end of the catch
        /// block, so Abort still ends the loop. Any other exception leaves the loop and ends the
        /// thread.
        /// </summary>
        private void RefreshTime()
        {
            while (true)
            {
                try
                {
                    Calculation();
                }
                catch (ThreadAbortException) { }
                catch { throw; }

                // The pause comes after each pass, so passes start about one second plus the
                // pass's own duration apart.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// The whole body runs inside Dispatcher.Invoke, so the calling thread blocks until the
        /// pass finishes, and cells and tooltips are changed only on the dispatcher thread.
        /// </summary>
        private void Calculation()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                bool Cur_Constraints = false;
                foreach (ReportData.Model model in Cur_ReportObj.ReportObj.Models)
                {
                    if (model.IsWord) continue;
                    
                    // A rule whose color string equals this reference string marks cells as errors
                    // and sets their color at once. Any other color is treated as a plain
                    // highlight.
                    string red = System.Drawing.Color.Red.ToString();
                    List<ReportData.Cell> b = new List<ReportData.Cell>();
                    List<Wintellect.PowerCollections.Pair<ReportData.Cell, Brush>> not_color = new List<Wintellect.PowerCollections.Pair<ReportData.Cell, Brush>>();
                    foreach (ReportData.ConditionalFormatting CF in model.ConditionalFormattings)
                    {
                        // Range is a comma-separated list of R1C1 cells or spans. For example,
                        // "R3C2:R4C5,R7C1" covers rows 3–4 by columns 2–5, plus row 7, column 1.
                        string[] ranges = CF.Range.Split(',');
                        foreach (string range in ranges)
                        {
                            string starting_ranges, ending_ranges;
                            if (range.IndexOf(':') > 0)
                            {
                                starting_ranges = range.Substring(0, range.IndexOf(':'));
                                ending_ranges = range.Substring(range.IndexOf(':') + 1);
                            }
                            else
                                starting_ranges = ending_ranges = range;

                            // The row number is the text between the first character and 'C', and
                            // the column number is the text after 'C'. For example, "R12C3" gives
                            // row 12, column 3.
                            int starting_row = Utils.Extensions.ToInt(starting_ranges.Substring(1, starting_ranges.IndexOf('C') - 1));
                            int starting_column = Utils.Extensions.ToInt(starting_ranges.Substring(starting_ranges.IndexOf('C') + 1));
                            int ending_row = Utils.Extensions.ToInt(ending_ranges.Substring(1, ending_ranges.IndexOf('C') - 1));
                            int ending_column = Utils.Extensions.ToInt(ending_ranges.Substring(ending_ranges.IndexOf('C') + 1));

                            // Both bounds are inclusive, so a single-cell range runs the inner
                            // body once.
                            for (int i = starting_row; i <= ending_row; i++)
                            {
                                for (int j = starting_column; j <= ending_column; j++)
                                {
                                    // Cells in the trailing Delta_Count_columns columns are never
                                    // checked. IsError is cleared while no rule has matched the
                                    // cell yet, so that it reflects only this pass.
                                    ReportData.Cell cell = model.Cells.FirstOrDefault(o => o.Row == i && o.Column == j && o.Column < model.Columns - Delta_Count_columns);
                                    if (cell != null)
                                    {
                                        if (!b.Contains(cell)) cell.IsError = false;

                                        // Every conditional of the rule is tested on the cell, so
                                        // several can match. A red match always applies, but a
                                        // non-red match applies only if nothing has matched the
                                        // cell yet in this pass.
                                        foreach (ReportData.Conditional cond in CF.Conditional)
                                        {
                                            string[] masoperator;
                                            // The postfix form of each Conditional is computed
                                            // once and then reused for every cell and every later
                                            // pass. The cache is keyed by the Conditional object
                                            // itself.
                                            if (conditional_cash.ContainsKey(cond)) {
                                                masoperator = conditional_cash[cond];
                                            } else {
                                                masoperator = Utils.PostfixNotationExpression.ConvertToPostfixNotation(cond.Value);
                                                conditional_cash.Add(cond, masoperator);
                                            }
                                            List<string> operands;
                                            if (formulas_cash.ContainsKey(cond)) {
                                                operands = formulas_cash[cond];
                                            } else {
                                                // This operand list is used only to build tooltips.
                                                // "[-" becomes "[@" before splitting so that a
                                                // negative relative offset is not split off as a
                                                // minus operator. For example, R[-1]C becomes
                                                // R[@1]C, and FindRowAndColumn turns '@' back into
                                                // '-'.
                                                operands = Utils.PostfixNotationExpression.Separate(cond.Value.Replace("[-", "[@"));
                                                formulas_cash.Add(cond, operands);
                                            }
                                            // z is the postfix token list with each cell reference
                                            // replaced by that cell's value.
                                            List<string> z = new List<string>();
                                            for (int q = 0; q < masoperator.Length; q++)
                                            {
                                                // A token that is not an operator and starts with
                                                // 'R' is a reference relative to the current cell
                                                // (i, j). An existing cell contributes its value, or
                                                // "0" when the value is null. A reference to an
                                                // absent cell, like any other token, is passed
                                                // through as text.
                                                if (Utils.PostfixNotationExpression.standart_operators.FirstOrDefault(g => g == masoperator[q]) == null)
                                                {
                                                    if (masoperator[q].StartsWith("R"))
                                                    {
                                                        Wintellect.PowerCollections.Pair<int, int> row_column = FindRowAndColumn(masoperator[q], i, j);
                                                        ReportData.Cell sell = model.Cells.FirstOrDefault(o => o.Row == row_column.First && o.Column == row_column.Second);
                                                        if (sell != null)
                                                        {
                                                            z.Add(sell.Value ?? "0");
                                                        }
                                                        else
                                                        {
                                                            z.Add(masoperator[q]);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        z.Add(masoperator[q]);
                                                    }
                                                }
                                                else
                                                {
                                                    z.Add(masoperator[q]);
                                                }
                                            }

                                            if (Convert.ToBoolean(Utils.PostfixNotationExpression.Result(z.ToArray())))
                                            {
                                                // This condition makes a red match override earlier
                                                // matches, while among non-red rules only the first
                                                // match for the cell counts.
                                                if ((cond.Color.ToString() == red) || !b.Contains(cell))
                                                {
                                                    // Resolution is checked against the stored
                                                    // responses. Only a red match that is not resolved
                                                    // sets Cur_Constraints.
                                                    bool IsResolve = cell.IsResolve(LocalStorage.Storage.Instance.PwdResponses);
                                                    cell.IsError = cond.Color.ToString() == red;
                                                    if (!IsResolve && cell.IsError) Cur_Constraints = true;

                                                    // Colors are chosen by priority. Error-child cells
                                                    // are left alone here. Otherwise, selected cells get
                                                    // 0, resolved cells get 1 and requested cells get 2.
                                                    // Any other cell gets the red brush at once, or has
                                                    // a non-red brush deferred.
                                                    if (!cell.IsErrorChild)
                                                    {
                                                        if (cell.IsSelect) { cell.Color = 0; }
                                                        else
                                                        {
                                                            if (IsResolve) { cell.Color = 1; }
                                                            else
                                                            {
                                                                if (cell.IsRequest(LocalStorage.Storage.Instance.PwdRequests)) { cell.Color = 2; }
                                                                else
                                                                {
                                                                    if (cond.Color.ToString() == red) {
                                                                        cell.Color = cond.Brush;
                                                                    }
                                                                    else {
                                                                        not_color.Add(new Wintellect.PowerCollections.Pair<ReportData.Cell, Brush>(cell, cond.Brush));
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // Tooltips are cached by formula text and cell
                                                    // position, so GetToolTip runs once per formula and
                                                    // cell.
                                                    Tool_Tip ct = Tool_Tips.FirstOrDefault(o => o.formula == cond.Value && o.i == i && o.j == j);
                                                    if (ct == null)
                                                    {
                                                        ct = new Tool_Tip(i, j, cond.Value, GetToolTip(model, operands, i, j));
                                                        Tool_Tips.Add(ct);
                                                    }
                                                    cell.Tooltip = ct.tool_tip;

                                                    // A cell can be added more than once; b is only
                                                    // queried with Contains.
                                                    b.Add(cell);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The second phase compares cells flagged Excess or Increment with their
                    // counterparts in a previous-period report. The trailing Delta_Count_columns
                    // columns are skipped, as in the first phase.
                    foreach (ReportData.Cell cell in model.Cells)
                    {
                        if ((cell.Excess || cell.Increment) && cell.Column < model.Columns - Delta_Count_columns)
                        {
                            ReportData.ReportObj PrevReportObj = null;
                            string sheetName = "";
                            int delta_R = 0;
                            int delta_C = 0;

                            // Both markers are cleared on every pass. A cell with an empty value
                            // stays cleared and is not compared.
                            cell.IsExcess = "";
                            cell.IsIncrement = "";
                            if (string.IsNullOrEmpty(cell.Value)) { continue; }

                            // A cell without a formula is compared with the window's
                            // PrevReportObj, at the same sheet name and the same coordinates.
                            if (Utils.Extensions.IsNullOrEmpty(cell.Formula))
                            {
                                PrevReportObj = this.PrevReportObj;
                                sheetName = model.SheetName;
                            }
                            else {
                                // The formula is expected as "{sourceId}R[dr]C[dc]", optionally
                                // wrapped in HYPERLINK. For example, "=HYPERLINK({S1}R[2]C[-1])"
                                // gives sourceId "S1", delta_R 2 and delta_C -1. A formula not
                                // starting with '{' leaves PrevReportObj null, so no comparison is
                                // made.
                                string stroka = cell.Formula.Replace("=HYPERLINK(", "").TrimEnd(')');
                                if (stroka.StartsWith("{"))
                                {
                                    string sourceId = stroka.Substring(1, stroka.IndexOf('}') - 1);
                                    ReportData.Source s = Cur_ReportObj.ReportObj.GetSourceById(sourceId);
                                    string delta_srt = stroka.Substring(stroka.IndexOf('}') + 1);
                                    delta_R = Utils.Extensions.ToInt(delta_srt.Remove(delta_srt.IndexOf('C')).Replace("R[", "").Replace("]", ""));
                                    delta_C = Utils.Extensions.ToInt(delta_srt.Substring(delta_srt.IndexOf('C')).Replace("C[", "").Replace("]", ""));
                                    if (s != null)
                                    {
                                        // The file name comes from the source's first part. Only
                                        // the first matching extension among .mrpt, .xls and .xlsx
                                        // is stripped.
                                        string file_name = s.Parts[0].Value;
                                        if (file_name.EndsWith(".mrpt"))
                                            file_name = file_name.Replace(".mrpt", "");
                                        else if (file_name.EndsWith(".xls"))
                                            file_name = file_name.Replace(".xls", "");
                                        else if (file_name.EndsWith(".xlsx"))
                                            file_name = file_name.Replace(".xlsx", "");

                                        string file1 = "", file2 = "";
                                        // A name such as "A$B" supplies both parts of the search
                                        // pattern, and only the first two pieces are used. A name
                                        // without '$' pairs itself with the current report's
                                        // Models_Revision.
                                        if (file_name.Contains("$"))
                                        {
                                            string[] files = file_name.Split('$');
                                            file1 = files[0];
                                            file2 = files[1];
                                        }
                                        else
                                        {
                                            file1 = file_name;
                                            file2 = Cur_ReportObj.ReportObj.Models_Revision;
                                        }

                                        sheetName = s.SheetNames.FirstOrDefault(o => o.Second.First.ToString().ToLower() == sourceId.ToLower()).First;

                                        // The value is taken from Properties_Year. For a yearly
                                        // interval it is that value. Otherwise it is that value
                                        // when the current interval's key is greater than its
                                        // PrevKey, and one less when it is not, so for year Y with
                                        // Key not above PrevKey the result is Y−1.
                                        int MonthOfReport;
                                        if (Cur_ReportObj.ReportObj.Interval.Name == "Годовой период")
                                        {
                                            MonthOfReport = Utils.Extensions.ToInt(Cur_ReportObj.ReportObj.Properties_Year);
                                        }
                                        else
                                        {
                                            MonthOfReport = (Cur_ReportObj.ReportObj.Interval.Key > Cur_ReportObj.ReportObj.Interval.PrevKey) ? Utils.Extensions.ToInt(Cur_ReportObj.ReportObj.Properties_Year) : (Utils.Extensions.ToInt(Cur_ReportObj.ReportObj.Properties_Year) - 1);
                                        }

                                        // The cell's own SourceInterval is used first. Otherwise
                                        // the report's interval whose Key equals the current
                                        // PrevKey is used. If neither exists, no file is searched.
                                        ReportData.Interval interval = cell.SourceInterval;
                                        if (interval == null) {
                                            interval = Cur_ReportObj.ReportObj.Intervals.FirstOrDefault(o => o.Key == Cur_ReportObj.ReportObj.Interval.PrevKey);
                                        }
                                        if (interval != null)
                                        {
                                            // The pattern is
                                            // "file1$file2$senderCode$period$*.rptm". The resolved
                                            // name is cached per pattern, and this includes null
                                            // results, so a file that was not found is not
                                            // searched for again on later passes.
                                            string wild_pattern = string.Format("{0}${1}${2}${3}$*{4}", file1, file2, Cur_ReportObj.ReportObj.SendingData_Sender_Code, ReportObj.GetPeriod(MonthOfReport.ToString(), interval), ".rptm");
                                            String actualFileName;
                                            if ( actualFileNames_cash.ContainsKey(wild_pattern)) {
                                                actualFileName = actualFileNames_cash[wild_pattern];
                                            } else {
                                                actualFileName = GetActualFileName(wild_pattern);
                                                actualFileNames_cash.Add(wild_pattern, actualFileName);
                                            }

                                            if (actualFileName != null)
                                            {
                                                PrevReportObj = FindReportObj(actualFileName);
                                            }

                                        }
                                    }
                                    // If the source yields no report, the cell falls back to the
                                    // current report's previous period. This is the window's
                                    // PrevReportObj when the displayed report is ReportObj, and
                                    // otherwise the file listed in AllPrevPeriodFileName. The
                                    // fallback uses the model's own sheet and zero offsets.
                                    if (PrevReportObj == null)
                                    {
                                        if (Cur_ReportObj.ReportObj.Equals(ReportObj))
                                            PrevReportObj = this.PrevReportObj;
                                        else
                                            PrevReportObj = FindReportObj(AllPrevPeriodFileName[Cur_ReportObj]);

                                        sheetName = model.SheetName;
                                        delta_R = 0; delta_C = 0;
                                    }
                                }
                            }

                            if (PrevReportObj != null)
                            {
                                var prevModel = PrevReportObj.Models.FirstOrDefault(o => o.SheetName == sheetName);
                                if (prevModel != null)
                                {
                                    // The deltas are subtracted. For example, with delta_R 2 and
                                    // delta_C -1, a cell at (10, 4) is compared with (8, 5).
                                    var prevCell = prevModel.Cells.FirstOrDefault(o => o.Row == cell.Row - delta_R && o.Column == cell.Column - delta_C);
                                    if (prevCell != null)
                                    {
                                        if (cell.Excess)
                                        {
                                            
                                            // Both values are compared as integers via ToInt. A
                                            // previous value larger than the current one counts as
                                            // an excess error.
                                            if (Utils.Extensions.ToInt(prevCell.Value) > Utils.Extensions.ToInt(cell.Value))
                                            {
                                                bool IsResolve = cell.IsResolve(LocalStorage.Storage.Instance.PwdResponses);
                                                cell.IsError = true;
                                                if (!IsResolve && cell.IsError) Cur_Constraints = true;
                                                int colorIndex = 0;
                                                if (cell.IsSelect) { colorIndex = 0; }
                                                else
                                                    if (IsResolve) { colorIndex = 1; }
                                                    else
                                                        if (cell.IsRequest(LocalStorage.Storage.Instance.PwdRequests)) { colorIndex = 2; }
                                                        else
                                                        { colorIndex = 7; }

                                                cell.IsExcess = prevCell.Value;
                                                if (cell.Color is int && (int)cell.Color == colorIndex) { if (!b.Contains(cell)) { b.Add(cell); } }
                                                if ((cell.Color == null || (cell.Color is int && (int)cell.Color == 0)) && !cell.IsSelect)
                                                {
                                                    cell.Color = colorIndex; 
                                                    if (!b.Contains(cell)) { b.Add(cell); }
                                                }
                                            }
                                        }

                                        if (cell.Increment)
                                        {
                                            // The first peak level whose range contains the
                                            // previous value is used, where Left ≤ value ≤ Right
                                            // and a missing Right means no upper bound. Without
                                            // any peak levels the increment check does nothing.
                                            if (PeakLevels.Count > 0)
                                            {
                                                MonitoringInput.Dictionary.PeakLevel l = PeakLevels.FirstOrDefault(o => o.Left <= Utils.Extensions.ToInt(prevCell.Value) && (!o.Right.HasValue || ((!(o.Right.Value < Utils.Extensions.ToInt(prevCell.Value))))));
                                                if (l != null)
                                                {
                                                    // This is the percentage change from the previous
                                                    // value. The divisor becomes 1 when the previous
                                                    // text is exactly "0". For example, previous 200 and
                                                    // current 260 give 30, which exceeds a PercentChange
                                                    // of 25. Previous "0" and current 5 give 500.
                                                    double percent = (((float)(Utils.Extensions.ToInt(cell.Value)) - (float)Utils.Extensions.ToInt(prevCell.Value)) / (prevCell.Value == "0" ? (float)1 : (float)(Utils.Extensions.ToInt(prevCell.Value)))) * 100;
                                                    double dataPercent = Convert.ToDouble(l.PercentChange);
                                                    if (percent > dataPercent)
                                                    {
                                                        bool IsResolve = cell.IsResolve(LocalStorage.Storage.Instance.PwdResponses);
                                                        cell.IsError = true;
                                                        if (!IsResolve && cell.IsError) Cur_Constraints = true;
                                                        int colorIndex = 0;
                                                        if (cell.IsSelect) { colorIndex = 0; }
                                                        else
                                                        if (IsResolve) { colorIndex = 1; }
                                                        else
                                                        if (cell.IsRequest(LocalStorage.Storage.Instance.PwdRequests)) { colorIndex = 2; }
                                                        else
                                                            { colorIndex = 8; }

                                                        cell.IsIncrement = prevCell.Value;
                                                        if (cell.Color is int && (int)cell.Color == colorIndex) { if (!b.Contains(cell)) { b.Add(cell); } }
                                                        if ((cell.Color == null || (cell.Color is int && (int)cell.Color == 0)) && !cell.IsSelect)
                                                        {
                                                            cell.Color = colorIndex;
                                                            if (!b.Contains(cell)) { b.Add(cell); }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // This covers error-child cells that are not selected and have both the excess
                    // and increment markers set. Resolved cells get 4, requested cells get 5, and
                    // any other cell gets 6 if IsError is true or 4 if not.
                    foreach (ReportData.Cell cell in model.Cells.Where(o => o.IsErrorChild && !o.IsSelect && !Utils.Extensions.IsNullOrEmpty(o.IsExcess) && !Utils.Extensions.IsNullOrEmpty(o.IsIncrement))) 
                        if (cell.IsResolve(LocalStorage.Storage.Instance.PwdResponses)) cell.Color = 4; else
                            if (cell.IsRequest(LocalStorage.Storage.Instance.PwdRequests)) { cell.Color = 5; }
                            else { cell.Color = cell.IsError ? 6 : 4; }

                    // A deferred non-red brush applies only if the cell is still uncolored,
                    // meaning null or 0, after both phases.
                    foreach (Wintellect.PowerCollections.Pair<ReportData.Cell, Brush> pair in not_color)
                    {
                        if (pair.First.Color == null || (pair.First.Color is int && (int)pair.First.Color == 0))
                        {
                            pair.First.Color = pair.Second;
                        }
                    }

                    // When cb_notvalue is set, empty data cells outside the trailing columns are
                    // flagged IsNotValue. They also get index 3 if they are uncolored and not
                    // selected.
                    if (cb_notvalue)
                    {
                        foreach (ReportData.Cell cell in model.Cells)
                        {
                            if (cell.IsData && string.IsNullOrEmpty(cell.Value) && cell.Column < model.Columns - Delta_Count_columns)
                            {
                                if ((cell.Color == null || cell.Color is int && (int)cell.Color == 0) && !cell.IsSelect)
                                    cell.Color = 3;
                                cell.IsNotValue = true;
                            }
                        }
                    }

                    // Any colored cell not matched in this pass is reset to 0 and loses its
                    // tooltip, unless it is flagged IsNotValue or is an error child. This removes
                    // highlights whose condition no longer holds.
                    foreach (ReportData.Cell cell in model.Cells.Where(o => o.Color != null && !o.IsNotValue && !o.IsErrorChild))
                    {
                        if (!b.Contains(cell))
                        {
                            cell.Color = 0;
                            cell.Tooltip = null;
                        }
                    }

                    // Header references are filled only for the window's main report. Each
                    // HeaderRef is a dotted property path walked from the current report object.
                    // In the last segment '(' becomes '_' and ')' is dropped, so "A.B(1)" reads
                    // property A and then "B_1". A null result gives a null value.
                    if (ReportObj.Models_GUID == Cur_ReportObj.ReportObj.Models_GUID)
                    {
                        foreach (var cell in model.Cells.Where(o => !string.IsNullOrEmpty(o.HeaderRef)))
                        {
                            string strRef = "";
                            strRef = cell.HeaderRef;

                            object obj = Cur_ReportObj.ReportObj;
                            while (strRef.Contains('.'))
                            {
                                obj = Utils.Extensions.GetProperty<object>(obj, strRef.Substring(0, strRef.IndexOf('.')));
                                strRef = strRef.Substring(strRef.IndexOf('.') + 1);
                            }
                            obj = Utils.Extensions.GetProperty<object>(obj, strRef.Replace("(", "_").Replace(")", ""));
                            cell.Value = obj?.ToString();
                        }
                    }

                }

                // After every model is processed, the constraint flag is published and bound cells
                // are recomputed, again only for the main report.
                if (ReportObj.Models_GUID == Cur_ReportObj.ReportObj.Models_GUID)
                {
                    Constraints = Cur_Constraints;
                    foreach (Bind bind in addBinding)
                    {
                        string val = "";
                        // In Concatenate mode, each R reference, resolved relative to the bound
                        // cell, appends the referenced cell's value, and a missing cell appends
                        // nothing. The quoted-space token becomes one space. Every other item is
                        // appended verbatim.
                        if (bind.Operation == FormulaOperation.Concatenate)
                        {
                            foreach (string item in bind.Operand)
                            {
                                if (item.StartsWith("R"))
                                {
                                    Wintellect.PowerCollections.Pair<int, int> row_column = FindRowAndColumn(item, bind.Cell);
                                    ReportData.Cell cell = bind.Model.Cells.FirstOrDefault(o => o.Row == row_column.First && o.Column == row_column.Second);
                                    if (cell != null)
                                        val += cell.Value;
                                }
                                else
                                    val += item != "\" \"" ? item : " ";
                            }
                        }
                        else if (bind.Operation == FormulaOperation.Paste)
                        {
                            foreach (string item in bind.Operand)
                            {
                                // A "Property:" item is resolved with the same dotted-path walk as
                                // HeaderRef, and a null result appends nothing. Other items are
                                // appended as text.
                                if (item.StartsWith("Property:"))
                                {
                                    string property = item.Replace("Property:", "");
                                    object obj = Cur_ReportObj.ReportObj;
                                    while (property.Contains('.'))
                                    {
                                        obj = Utils.Extensions.GetProperty<object>(obj, property.Substring(0, property.IndexOf('.')));
                                        property = property.Substring(property.IndexOf('.') + 1);
                                    }
                                    obj = Utils.Extensions.GetProperty<object>(obj, property.Replace("(", "_").Replace(")", ""));
                                    val += obj?.ToString();
                                }
                                else
                                    val += item;
                            }
                        }

                        // The bound cell's value is overwritten on every pass.
                        bind.Cell.Value = val;
                    }
                }
            }));
        }
            
        /// <summary>
        /// Rebuilds a formula's text for a tooltip from its operand list. Each R reference is
        /// replaced by a bracketed label taken from the referenced row. From the column left of the
        /// referenced one, the loop moves leftwards and takes the first read-only cell whose value
        /// contains '.' and has only dots, digits and 'к'. For example, if that cell holds "1.2",
        /// the reference becomes "[1.2]". A reference with no such cell adds nothing, and operators
        /// and other tokens are copied unchanged.
        /// </summary>
        private string GetToolTip(ReportData.Model _model, List<string> _operands, int _i, int _j)
        {
            string result = "";
            foreach (string operand in _operands)
            {
                ReportData.Cell cell;
                if (Utils.PostfixNotationExpression.standart_operators.FirstOrDefault(o => o == operand) == null)
                {
                    if (operand.StartsWith("R"))
                    {
                        Wintellect.PowerCollections.Pair<int, int> row_column = FindRowAndColumn(operand, _i, _j);
                        for (int cur_col = row_column.Second - 1; cur_col >= 0; cur_col--)
                        {
                            cell = _model.Cells.FirstOrDefault(o => o.Row == row_column.First && o.Column == cur_col);
                            if (cell != null && cell.IsReadonly && cell.Value != null && cell.Value.Contains(".") && cell.Value.All(c => c == '.' || Utils.StringUtilsExtensions.IsDigitChar(c) || c == 'к')) 
                            {
                                result += string.Format("[{0}]", cell.Value);
                                // Setting cur_col to -1 ends the scan after the first label found.
                                cur_col = -1;
                            }

                        }
                    }
                    else
                        result += operand;
                }
                else result += operand;
            }

            return result;
        }

        private static Wintellect.PowerCollections.Pair<int, int> FindRowAndColumn(string _operand, int _row, int _column)
        {
            string[] coordinats = _operand.Substring(1).Split('C');
            int
                row = string.IsNullOrEmpty(coordinats[0]) ? _row : (coordinats[0].StartsWith("[") ? _row + Utils.Extensions.ToInt(coordinats[0].Replace("[", "").Replace("]", "").Replace("@", "-")) : Utils.Extensions.ToInt(coordinats[0])),
                column = string.IsNullOrEmpty(coordinats[1]) ? _column : (coordinats[1].StartsWith("[") ? _column + Utils.Extensions.ToInt(coordinats[1].Replace("[", "").Replace("]", "").Replace("@", "-")) : Utils.Extensions.ToInt(coordinats[1]));

            return new Wintellect.PowerCollections.Pair<int, int>(row, column);
        }

        /// <summary>
        /// This overload resolves the reference relative to the cell's own row and column, and is
        /// used for bound cells.
        /// </summary>
        private Wintellect.PowerCollections.Pair<int, int> FindRowAndColumn(string _operand, ReportData.Cell _cell)
        {
            return FindRowAndColumn(_operand, _cell.Row, _cell.Column);
        }

        /// <summary>
        /// Only the listed property names set IsChange. This handler never clears the flag.
        /// </summary>
        private void d_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value" || e.PropertyName == "Text" || e.PropertyName == "Document" ||
                e.PropertyName == "Models_Revision" || e.PropertyName == "Properties_Year" || e.PropertyName == "Present_text" ||
                e.PropertyName == "SendingData_Sender_Name" || e.PropertyName == "Comment")
                IsChange = true;
        }
        #region Control`s event
        /// <summary>
        /// Focus is cleared first. The save prompt appears only when there are changes, the file is
        /// valid, the report is not marked successful and the user-report view is visible. Cancel
        /// keeps the window open, Yes saves and stays open if the save is cancelled, and No closes
        /// without saving.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            BaseReportObj.ClearFocus();

            if (IsChange && ReportObj.IsValidFile && !ReportObj.IsSuccess && IsUserReport == Visibility.Visible)
            {
                var res = MessageBox.Show("Имеются несохраненные изменения, сохранить?", "Закрытие отчета", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                if (res == MessageBoxResult.Cancel)
                    e.Cancel = true;
                else if (res == System.Windows.MessageBoxResult.Yes)
                {
                    if (Save(true, true) == MessageBoxResult.Cancel) e.Cancel = true;
                }
            }
            // Once closing goes ahead, the source reports are cleared and the refresh thread is
            // aborted, which ends the RefreshTime loop.
            if (!e.Cancel)
            {
                SourceReportObj.Clear();
                timerefresh.Abort();
            }
        }

        /// <summary>
        /// Shift with numpad plus or minus changes the window's FontSize by one point. The
        /// modifiers must be exactly Shift, so the same keys with Ctrl or Alt added are ignored.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
            {
                if (e.Key == Key.Add)
                    this.FontSize += 1;
                else 
                if (e.Key == Key.Subtract)
                    this.FontSize -= 1;
            }
        }
        #endregion
    }
}
