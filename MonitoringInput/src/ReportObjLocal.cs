/*
 * Loads a saved report and checks it, producing one text of problems with one message per line.
 * The constructor wraps a ReportObj and marks it successful from received tickets. ValidData runs
 * its checks in a fixed order: the file checksum, then each model's red conditional-format
 * formulas evaluated cell by cell, then comparison with a previous-period report (cumulative drops
 * and sharp rises), then empty required cells, and finally whether the template is known and
 * current. The helpers resolve relative R1C1 operands, build readable cell labels and work out how
 * many trailing columns to leave out of every check.
 */
using ReportData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using Wintellect.PowerCollections;
using Utils;
using Converter;
using MonitoringInput.Dictionary;
using System.IO;
using System.Drawing;
using LocalStorage;

namespace MonitoringInput {
    public class ReportObjLocal {


        /// <summary>
        /// The loaded report. ValidData also builds ReportObjLocal instances just to get this
        /// object for previous-period files, so that their success flag is set as well.
        /// </summary>
        public ReportObj ro;

        /// <summary>
        /// Loads the report from the file and then sets IsSuccess. That check needs the report's
        /// template GUID, year and interval, so it must run after loading.
        /// </summary>
        public ReportObjLocal(string _file_name) {
            ro = new ReportObj(_file_name);
            // The report counts as successful (its period closed) when a received close-period
            // ticket matches its template GUID, year and interval key.
            ro.IsSuccess = Storage.Instance.Tickets.Receive.Any (o => {
                return o.TicketType == TicketTypeEnum.ClosePeriod &&
                ((Converter.Data.Template)o.SourceData).Id == ro.Models_GUID_Template &&
                o.Period.Year.ToString () == ro.Properties_Year && o.Period.Interval.Key == ro.Interval.Key.ToString ();
            });
        }

        /// <summary>
        /// Returns every problem found, separated by "\r\n", or an empty string if there are none.
        /// The StringBuilder stays null until the first message is added, and that is how the empty
        /// result comes about. If progressChanged is given, it receives (done, total) pairs.
        /// </summary>
        public static string ValidData (string _file_name, Action<Utils.Tuple<int, int>> progressChanged = null) {
            StringBuilder sb = null;
            var ro = new ReportObj (_file_name);
            // A checksum failure does not stop validation. Its message simply comes first and
            // later messages are appended after a line break.
            if (!ro.IsValidFile) {
                sb = new StringBuilder ();
                sb.Append ("Ошибка контрольной суммы");
            }
            // Condition colours are compared through their ToString text, so only conditions whose
            // colour prints the same as red produce errors.
            string red_color = Color.Red.ToString ();
            // Caches reports from other files by path, so that each one is loaded at most once per
            // call.
            Dictionary<string, ReportObj> report_dictionary = new Dictionary<string, ReportObj> ();
            ReportObj prev_reportObj = null;

            if (ro.Interval != null) {
                // Finds the default previous report: the same model name, revision and sender for
                // the interval whose key is this interval's PrevKey. If no file matches,
                // prev_reportObj stays null and the comparisons that depend on it are skipped.
                var prev_interval = ro.Intervals.FirstOrDefault (o => o.Key == ro.Interval.PrevKey);
                if (prev_interval != null) {
                    // The previous interval is in the same year only when its key is smaller. For
                    // example, if Key is 1 and PrevKey is 4, the year wraps back, so 2021 becomes
                    // 2020.
                    int prev_year = ro.Interval.Key > ro.Interval.PrevKey ? ro.Properties_Year.ToInt () : ro.Properties_Year.ToInt () - 1;
                    // The pattern has the form name$revision$sender$period$*.rptm.
                    // GetActualFileNameStatic turns it into a path, or null when there is none.
                    var prev_report_regex = string.Format ("{0}${1}${2}${3}$*{4}", ro.Models_Name, ro.Models_Revision, ro.SendingData_Sender_Code, ReportObj.GetPeriod (prev_year.ToString (), prev_interval), ".rptm");
                    var report_path = ReportWindow.GetActualFileNameStatic (prev_report_regex);
                    if (report_path != null)
                        prev_reportObj = new ReportObjLocal (report_path).ro;
                }
            }
            // Thresholds for sharp rises. If the file does not exist, the list stays empty and the
            // increment check never fires.
            List<PeakLevel> _peakLevels = new List<PeakLevel>();
            if (File.Exists(ConfigHelper.PeakLevelsFileName))
            {
                _peakLevels = PeakLevel.LoadFromFile().ToList();
            }
            #region Compute Progress
            int progress_count = 0;
            int progress_max_count = 0;
            // The total is one step for each conditional formatting plus one for each cell in the
            // non-Word models. This matches the increments made in the two loops below.
            foreach (var o in ro.Models.Where(a => !a.IsWord)) {
                progress_max_count += o.ConditionalFormattings.Count + o.Cells.Count;
            }
            #endregion
            foreach (var model in ro.Models) {
                if (model.IsWord)
                    continue;
                var Delta_Count_columns = GetDeltaCountColumns (ro, model);
                #region Проверка формул
                // Each formatting's Range is a comma-separated list of R1C1 addresses or address
                // ranges. Each one is expanded to a rectangle of cells.
                foreach (var conditionalFormatting in model.ConditionalFormattings) {
                    var arrayRange = conditionalFormatting.Range.Split (',');
                    foreach (var range in arrayRange) {
                        string first_cell;
                        string second_cell;
                        if (range.IndexOf (':') > 0) {
                            first_cell = range.Substring (0, range.IndexOf (':'));
                            second_cell = range.Substring (range.IndexOf (':') + 1);
                        }
                        else {
                            first_cell = second_cell = range;
                        }
                        // Example: "R5C3:R7C4" gives rows 5 to 7 and columns 3 to 4. A single
                        // address such as "R5C3" covers just that one cell.
                        int row_start = first_cell.Substring (1, first_cell.IndexOf ('C') - 1).ToInt ();//Получаем строку начала диапазона
                        int column_start = first_cell.Substring (first_cell.IndexOf ('C') + 1).ToInt ();//Получаем колонку начала диапазона
                        int row_end = second_cell.Substring (1, second_cell.IndexOf ('C') - 1).ToInt ();//Получаем строку конца диапазона
                        int column_end = second_cell.Substring (second_cell.IndexOf ('C') + 1).ToInt ();//Получаем колонку конца диапазона
                        for (int current_row = row_start; current_row <= row_end; current_row++) {
                            for (int current_column = column_start; current_column <= column_end; current_column++) {
                                foreach (var condition in conditionalFormatting.Conditional) {
                                    // The expression is converted again for every cell and
                                    // condition. This is needed because the loop below overwrites
                                    // operands in place with values from the current cell's
                                    // position.
                                    var ConvertToPostfixNotation = Utils.PostfixNotationExpression.ConvertToPostfixNotation (condition.Value);
                                    for (int k = 0; k < ConvertToPostfixNotation.Length; k++) {
                                        if (Utils.PostfixNotationExpression.standart_operators.FirstOrDefault (g => g == ConvertToPostfixNotation [k]) == null) { //Проверяется является ли оператор оператором арфиметики
                                            // Operands starting with R are cell references
                                            // relative to the current cell. They are replaced with
                                            // the referenced cell's value, or "0" when that value
                                            // is null. References to cells that do not exist stay
                                            // as they are.
                                            if (ConvertToPostfixNotation [k].StartsWith ("R"))//Относительный столбец/строка содержит 'R'
                                            {
                                                var row_column = FindRowAndColumn (ConvertToPostfixNotation [k], current_row, current_column);
                                                var cell_operand = model.Cells.FirstOrDefault (o => o.Row == row_column.First && o.Column == row_column.Second);
                                                if (cell_operand != null)
                                                    ConvertToPostfixNotation [k] = cell_operand.Value ?? "0";
                                            }
                                        }
                                    }
                                    // Only existing cells to the left of the program-generated
                                    // columns are checked. The column limit is Columns minus
                                    // GetDeltaCountColumns.
                                    var cell = model.Cells.FirstOrDefault (o => o.Row == current_row && o.Column == current_column && o.Column < (model.Columns - Delta_Count_columns));
                                    if (cell != null) {
                                        // An error is reported when the condition evaluates to
                                        // true, its colour is red, and the cell has no resolving
                                        // response in PwdResponses.
                                        if (System.Convert.ToBoolean (PostfixNotationExpression.Result (ConvertToPostfixNotation))) {
                                            if (!cell.IsResolve (Storage.Instance.PwdResponses) && condition.Color.ToString () == red_color) {
                                                if (sb == null) {
                                                    sb = new StringBuilder ();
                                                }
                                                else {
                                                    sb.Append ("\r\n");
                                                }
                                                sb.AppendFormat ("Ошибка в ячейке: {0}", GetCellName (model, cell));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // One progress step for each conditional formatting, reported after all of its
                    // ranges are done.
                    progress_count++;
                    if (progressChanged != null)
                        progressChanged (new Utils.Tuple<int, int> (progress_count, progress_max_count));
                }
                #endregion
                #region Проверка таблиц
                foreach (var cell in model.Cells) {
                    // Only cells marked Excess or Increment, left of the generated columns, are
                    // compared with a previous period.
                    if ((cell.Excess || cell.Increment) && cell.Column < (model.Columns - Delta_Count_columns)) {
                        ReportObj prev_report = null;
                        string sheet_name = "";
                        int delta_R = 0;
                        int delta_C = 0;
                        // Both markers are cleared before any early exit. This means cells that
                        // are empty now, or no longer flagged, do not keep old markers. When a
                        // check fires, the marker is set to the previous value.
                        cell.IsExcess = "";
                        cell.IsIncrement = "";
                        if (string.IsNullOrEmpty (cell.Value)) {
                            continue;
                        }
                        if (!cell.Formula.IsNullOrEmpty ()) {
                            // A formula like =HYPERLINK({id}R[1]C[-2]) becomes "{id}R[1]C[-2]".
                            // From that we get the source id, delta_R = 1 and delta_C = -2. The
                            // previous cell is then looked up at Row - 1, Column + 2.
                            var formula = cell.Formula.Replace ("=HYPERLINK(", "").TrimEnd (')');
                            if (formula.StartsWith ("{")) {
                                var id = formula.Substring (1, formula.IndexOf ('}') - 1);
                                var source = ro.GetSourceById (id);
                                var refer = formula.Substring (formula.IndexOf ('}') + 1);
                                delta_R = refer.Remove (refer.IndexOf ('C')).Replace ("R[", "").Replace ("]", "").ToInt ();
                                delta_C = refer.Substring (refer.IndexOf ('C')).Replace ("C[", "").Replace ("]", "").ToInt ();
                                if (source != null) {
                                    // The source's first part is a file name. Its extension is
                                    // removed and what is left is split into name and version at
                                    // '$'. Without a '$', the current report's revision is used as
                                    // the version.
                                    string targetFile = source.Parts [0].Value;
                                    if (targetFile.EndsWith (".mrpt"))
                                        targetFile = targetFile.Replace (".mrpt", "");
                                    else if (targetFile.EndsWith (".xls"))
                                        targetFile = targetFile.Replace (".xls", "");
                                    else if (targetFile.EndsWith (".xlsx"))
                                        targetFile = targetFile.Replace (".xlsx", "");
                                    string target_name;
                                    string target_version;
                                    if (targetFile.Contains ("$")) {
                                        var splitTargetFile = targetFile.Split ('$');
                                        target_name = splitTargetFile [0];
                                        target_version = splitTargetFile [1];
                                    }
                                    else {
                                        target_name = targetFile;
                                        target_version = ro.Models_Revision;
                                    }
                                    // The sheet to compare against is the source sheet whose id
                                    // matches the formula's id, ignoring case.
                                    sheet_name = source.SheetNames.FirstOrDefault (s => s.Second.First.ToString ().ToLower () == id.ToLower ()).First;
                                    int prev_year;
                                    // For an interval with the annual name, the year is not
                                    // decremented. Any other interval uses the same wrap rule as
                                    // above.
                                    if (ro.Interval.Name == "Годовой период") {
                                        prev_year = ro.Properties_Year.ToInt ();
                                    }
                                    else {
                                        prev_year = ro.Interval.Key > ro.Interval.PrevKey ? ro.Properties_Year.ToInt () : ro.Properties_Year.ToInt () - 1;
                                    }
                                    // A cell-specific source interval takes priority over the
                                    // interval that comes before the report's own.
                                    var prev_interval = cell.SourceInterval;
                                    if (prev_interval == null) {
                                        prev_interval = ro.Intervals.FirstOrDefault (o => o.Key == ro.Interval.PrevKey);
                                    }
                                    if (prev_interval != null) {
                                        var prev_report_regex = string.Format ("{0}${1}${2}${3}$*{4}", target_name, target_version, ro.SendingData_Sender_Code, ReportObj.GetPeriod (prev_year.ToString (), prev_interval), ".rptm");
                                        var report_path = ReportWindow.GetActualFileNameStatic (prev_report_regex);
                                        if (report_path != null) {
                                            if (report_dictionary.ContainsKey (report_path))
                                                prev_report = report_dictionary [report_path];
                                            else {
                                                prev_report = new ReportObjLocal (report_path).ro;
                                                report_dictionary.Add (report_path, prev_report);
                                            }
                                        }
                                    }
                                }
                                // If no source report is found, the cell is compared with the same
                                // sheet and position in the default previous report instead. The
                                // offsets are reset to zero for this.
                                if (prev_report == null) {
                                    prev_report = prev_reportObj;
                                    sheet_name = model.SheetName;
                                    delta_R = 0;
                                    delta_C = 0;
                                }
                            }
                        }
                        else {
                            // Plain cells without a formula are always compared at the same
                            // address in the default previous report.
                            prev_report = prev_reportObj;
                            sheet_name = model.SheetName;
                        }
                        if (prev_report != null) {
                            var prev_model = prev_report.Models.FirstOrDefault (o => o.SheetName == sheet_name);
                            if (prev_model != null) {
                                var prev_cell = prev_model.Cells.FirstOrDefault (o => o.Row == cell.Row - delta_R && o.Column == cell.Column - delta_C);
                                if (prev_cell != null) {
                                    if (cell.Excess) {
                                        // Excess marks a cumulative value. It is an error when the
                                        // previous period's value is larger, for example previous
                                        // 120 and current 100.
                                        if (prev_cell.Value.ToInt () > cell.Value.ToInt ()) {
                                            var isResolve = cell.IsResolve (Storage.Instance.PwdResponses);
                                            if (!isResolve) {
                                                cell.IsExcess = prev_cell.Value;
                                                if (sb == null) {
                                                    sb = new StringBuilder ();
                                                }
                                                else {
                                                    sb.Append ("\r\n");
                                                }
                                                sb.AppendFormat ("В ячейке: {0} накопительное значение меньше значения в предыдущем периоде: текущее - {1}, предыдущее {2}", GetCellName (model, cell), cell.Value, prev_cell.Value);
                                            }
                                        }
                                    }
                                    if (cell.Increment) {
                                        if (_peakLevels.Count > 0) {
                                            // Picks the first level whose range from Left to Right
                                            // contains the previous value. A null Right means the
                                            // range has no upper bound.
                                            var ourLevel = _peakLevels.FirstOrDefault(o => o.Left <= prev_cell.Value.ToInt() && (!o.Right.HasValue || o.Right.Value >= prev_cell.Value.ToInt()));
                                            if (ourLevel != null) {
                                                // This is the percentage change from the previous
                                                // value. For example, previous 200 and current 260
                                                // give 30. A literal "0" previous value is divided
                                                // by 1 instead, so 0 to 5 gives 500.
                                                var d = ((float)cell.Value.ToInt() - (float)prev_cell.Value.ToInt()) / (prev_cell.Value == "0" ? 1f : prev_cell.Value.ToInt()) * 100;
                                                double percent = Convert.ToDouble(ourLevel.PercentChange);
                                                // The error needs the change to be strictly above
                                                // the level's PercentChange. A change exactly equal
                                                // to it passes.
                                                if (d > percent) {
                                                    var isResolve = cell.IsResolve(Storage.Instance.PwdResponses);
                                                    if (!isResolve) {
                                                        cell.IsIncrement = prev_cell.Value;
                                                        if (sb == null) {
                                                            sb = new StringBuilder();
                                                        }
                                                        else {
                                                            sb.Append("\r\n");
                                                        }
                                                        sb.AppendFormat("В ячейке: {0} существенное увеличение значения: текущее - {1}, предыдущее {2}", GetCellName(model, cell), cell.Value, prev_cell.Value);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // One progress step per cell, whether or not the cell was checked.
                    progress_count++;

                    if (progressChanged != null) {
                        progressChanged (new Utils.Tuple<int, int> (progress_count, progress_max_count));
                    }
                }
                if (progressChanged != null)
                    progressChanged (new Utils.Tuple<int, int> (progress_count, progress_max_count));
                #endregion
            }
            // A separate pass after all the comparisons, so empty-cell messages come after the
            // formula and period messages.
            foreach (var model in ro.Models.Where (o => !o.IsWord)) {
                var Delta_Count_columns = GetDeltaCountColumns (ro, model);
                #region Проверка пустых полей
                // Required data cells left empty are errors unless IsCanEmpty allows it. The
                // column limit is the same as in the checks above.
                foreach (var cell in model.Cells.Where(o => o.IsData && string.IsNullOrEmpty(o.Value) && !o.IsCanEmpty
                    && o.Column < (model.Columns - Delta_Count_columns)))
                {
                    if (sb == null)
                        sb = new StringBuilder();
                    else
                        sb.Append("\r\n");
                    sb.AppendFormat("Нет данных в ячейке: {0}", GetCellName(model, cell));
                }
                #endregion
            }
            var template_guid = ro.Models_GUID_Template;
            // Every .mrpt file under the template folder, searched recursively, is loaded so it
            // can be matched by GUID. If none matches, the report is flagged as made on an unknown
            // template and the version check is skipped.
            var templates_file_path = Directory.GetFiles (ConfigHelper.TemplateFolder, "*", SearchOption.AllDirectories).Where (o => Path.GetExtension (o) == ".mrpt").ToArray ();
            var modelObj = templates_file_path.Select (t => new ModelObj (t)).FirstOrDefault (mo => mo.Models_GUID.Equals (template_guid));
            if (modelObj == null) {
                if (sb == null)
                    sb = new StringBuilder ();
                else
                    sb.Append ("\r\n");
                sb.Append ("Отчет создан на неизвестном шаблоне!");
            }
            if (modelObj != null) {
                var culture = System.Globalization.CultureInfo.CreateSpecificCulture ("en-US");

                foreach (var path in templates_file_path) {
                    var mo = new ModelObj (path);
                    
					// Only templates with the same name but a different GUID are treated as other
					// revisions of this report's template.
					if (mo.Models_GUID.Equals (modelObj.Models_GUID) || mo.Models_Name != modelObj.Models_Name) {
                        continue;
                    }
                    try {
                        // The revisions are compared part by part as integers, so "1.10" is newer
                        // than "1.2". A revision that cannot be parsed is skipped by the empty
                        // catch.
                        if (Wizard.NewReportWizard.NewReportWizardViewModel.compareVersions (mo.Models_Revision, modelObj.Models_Revision, culture) > 0) {
                            // The period text is split at '-' and its first part is read as the
                            // start date. The report is flagged only if that start is on or after
                            // the newer template's StartedAt. The message is added once for each
                            // qualifying newer template.
                            string period = ReportObj.GetPeriod (ro.Properties_Year, ro.Interval);
                            var period2 = period.Split ('-');
                            var dateBegin = period2 [0].ToDateTime ();
                            if (dateBegin != null && dateBegin >= mo.Models_StartedAt) {
                                if (sb == null)
                                    sb = new StringBuilder ();
                                else
                                    sb.Append ("\r\n");
                                sb.Append ("Отчет создан на шаблоне старой версии!");
                            }
                        }
                    }
                    catch {
                    }
                }


            }
            // An empty string means the report passed every check.
            return sb == null ? "" : sb.ToString ();
        }

        /// <summary>
        /// Builds a label from the row's own cells: the cell just left of the row's first data
        /// column, and the next cell to the left of that. Example: data starting at column 4, "1.2"
        /// in column 3 and "Sales" in column 2 give "1.2 - Sales" in quotes.
        /// </summary>
        private static string GetCellName (Model _model, Cell _cell) {
            string sb = "";
            int col_digit = _model.Cells.Where (o => o.Row == _cell.Row && o.IsData).Min (o => o.Column) - 1;
            var cell_digit = _model.Cells.FirstOrDefault (o => o.Row == _cell.Row && o.Column == col_digit);
            // If there is no cell just before the data columns, the label is an empty string.
            if (cell_digit != null) {
                sb += string.Format ("\"{0}", cell_digit.Value);
                var cell_address = _model.Cells.Where (o => o.Row == _cell.Row && o.Column < col_digit).OrderByDescending (o => o.Column).FirstOrDefault ();
                if (cell_address != null) {
                    sb += string.Format (" - {0}", cell_address.Value);
                }
                sb += "\"";
            }
            return sb;
        }
        private static Pair<int, int> FindRowAndColumn (string _operand, int _row, int _column) {
            var row_column = _operand.Substring (1).Split ('C');
            int row = string.IsNullOrEmpty (row_column [0]) ? _row : row_column [0].StartsWith ("[") ? _row + row_column [0].Replace ("[", "").Replace ("]", "").Replace("@", "-").ToInt () :
                row_column [0].ToInt ();
            int column = string.IsNullOrEmpty (row_column [1]) ? _column : row_column [1].StartsWith ("[") ? _column + row_column [1].Replace ("[", "").Replace ("]", "").Replace("@", "-").ToInt () :
                row_column [1].ToInt ();
            return new Pair<int, int> (row, column);
        }

        /// <summary>
        /// Counts the distinct columns that hold data cells.
        /// </summary>
        private static int GetDeltaCountColumns (ReportObj _reportObj, Model _model) {
            //Считает кололчество столбцов, которое создает программа
            List<int> col_data = new List<int> ();
            foreach (var cell in _model.Cells.Where (cell => cell.IsData && !col_data.Contains (cell.Column))) {
                col_data.Add (cell.Column);
            }
            // Without territory items, half of the distinct data columns count as
            // program-generated. For example, 6 distinct data columns give 3, so with 10 Columns
            // only columns below 7 are checked. With territory items, nothing is left out.
            int delta_Count_columns = _reportObj.Models_HasTerritoryItems.Value ? 0 : col_data.Count () / 2;
            return delta_Count_columns;
        }


    }
}
