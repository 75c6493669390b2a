/*
 * Builds a consolidated report by adding up the saved reports of child organisations, and handles
 * the comment and child-error commands of the report window. cSum (interactive) and SumReport
 * (static, recursing through AddChild) look up each child's report file from a name pattern. Both
 * build a list of Child entries flagged as loaded or not, plus a code-to-file map, and pass them
 * to SumStatic. SumStatic first clears the parent's editable cells and paragraphs. It then adds
 * child numbers cell by cell, appends child text through AddDocument, flags cells through
 * IsResolve or ConditionalRed, and recomputes SumPercent cells. The window path then saves the
 * report and shows the children list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using ReportData;
using MonitoringInput.Distribute;
using Utils;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using Monitoring.Common.Dialogs;
using System.Windows.Threading;
using Wintellect.PowerCollections;
using Contracts;
using LocalStorage;
using Paragraph = System.Windows.Documents.Paragraph;

namespace MonitoringInput
{
    /// <summary>
    /// Логика взаимодействия для Report.xaml
    /// </summary>
    public partial class ReportWindow : Window
    {
        /// <summary>
        /// Консолидация данных
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cSum(object sender, ExecutedRoutedEventArgs e)
        {
            // The confirmation comes first because consolidation overwrites every editable value
            // and then saves without asking again.
            var result = MessageBox.Show("Вы уверены, что хотите получить консолидированные данные?\r\nВсе введенные данные будут сброшены.\r\nОтчет будет сохранен автоматически!", "Подтверждение консолидации данных", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                var result_report = "";

                var allReport = new List<Child>();
                var files = new Dictionary<string, string>();
                var count = 0; // кол-во отсутствующих отчетов
                // Only the direct children of TreeUser are visited here. The static path through
                // AddChild also skips members with a RetroDate and expands transit members.
                foreach (var child in TreeUser.Children)
                {
                    // The pattern joins model name, revision, child code and period with '$' and
                    // puts a wildcard before the ".rptm" extension; GetActualFileName resolves it
                    // to one file or null.
                    var fileFlt = string.Format("{0}${1}${2}${3}$*{4}", ReportObj.Models_Name, ReportObj.Models_Revision, child.Code, ReportObj.GetPeriod(), ".rptm");
                    var file = GetActualFileName(fileFlt);
                    if (file != null)
                    {
                        var ro = new ReportObjLocal(file).ro;
                        allReport.Add(new Child(ro, child.Name, child.Code, true));
                        // Files are keyed by child code, so two children with the same code would
                        // make Dictionary.Add throw.
                        files.Add(child.Code, file);
                    }
                    else
                    {
                        // A child without a file is still listed, with a null ReportObj and IsLoad
                        // false, so that it still appears in the XML and in the Children list.
                        allReport.Add(new Child(null, child.Name, child.Code, false));

                        if (count < 5) // выведем только первые 5 позиций, а остальная будет написана многоточием.
                        {
                            // The first missing name starts the message with its header, and each
                            // later name is put on a new line.
                            if (string.IsNullOrEmpty(result_report)) result_report = "Не найдены файлы отчетов от следующих организаций:\r\n";
                            else result_report += "\r\n";

                            result_report += string.Format("{0};", child.Name);
                        }

                        count++;
                    }
                }

                if (!string.IsNullOrEmpty(result_report))
                {
                    // Example: with 7 missing children the message lists 5 names, the header gets
                    // "(всего 7)", and "..." follows, with the last ';' kept. With 3 missing, all
                    // names are shown and only the trailing ';' is trimmed.
                    if (count > 4) result_report = string.Format("{0}\r\n...", result_report.Replace("организаций:", string.Format("организаций (всего {0}):", count)));
                    else result_report = result_report.TrimEnd(';');


                    var result_sum = MessageBox.Show(string.Format("{0}\r\nПродолжить?", result_report), "Подтверждение консолидации данных", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    // Answering No here leaves the report unchanged.
                    if (result_sum == MessageBoxResult.Yes) Sum(allReport, files);
                }
                else Sum(allReport, files);

                // The list is only needed for this run; SumStatic has already copied its entries
                // into ReportObj.Children.
                allReport.Clear();
            }
        }

        private void Sum(List<Child> _allReport, Dictionary<string, string> _files)
        {
            Cursor = Cursors.Wait;

            // Order matters here: the data is summed first, then saved with the arguments (false,
            // true), then cached cell colouring is cleared and the children list rebuilt from the
            // new ReportObj.Children.
            SumStatic(ReportObj, _allReport, _files);
             
            Save(false, true);
            Cursor = Cursors.Arrow;
            MessageBox.Show("Консолидация выполнена", "Консолидация данных", MessageBoxButton.OK, MessageBoxImage.Information);

            ClearNotValueBrush(); // очистим все раскраски кэшированных ячеек

            CreateList();
            LB_Children.ItemsSource = AllReports;
            // The children list and its splitter are shown only after a consolidation.
            LB_Children.Visibility = GrSpliter.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Works in a fixed order: clear the parent, build the XML root, then for each child add
        /// its data, restore Word children from file, and write the child to XML and Children.
        /// Clearing must come first, because every later step adds onto the existing values.
        /// </summary>
        private static void SumStatic(ReportObj _reportObj, List<Child> _allReport, Dictionary<string, string> _files)
        {
            // Excel:Шаг 1. Очищаем все ячейки в каждом потомке
            // The result cells are added up below like the values, so they are cleared too; else a
            // repeated consolidation would add the children onto the earlier totals.
            foreach (var cell in _reportObj.Models.Where(o => !o.IsWord && !o.IsReadonly).SelectMany(o => o.Cells).Where(o => !o.IsReadonly || o.IsResultValue)) cell.Value = "0";

            // Word:Шаг 1. Очищаем все параграфы документов
            foreach (var models in _reportObj.Models.Where(o => o.IsWord))
                foreach (var paragraphOrTable in models.ParagraphOrTables)
                {
                    // A ParagraphOrTable holds either a single Paragraph or a collection of
                    // Paragraphs (a table). Read-only ones keep their fixed text, and the others
                    // get an empty FlowDocument that child text is appended to.
                    if (paragraphOrTable.Paragraph != null)
                    {
                        if (!paragraphOrTable.Paragraph.IsReadonly)
                            paragraphOrTable.Paragraph.Document = new FlowDocument();
                    }
                    else
                        foreach (var paragraph in paragraphOrTable.Paragraphs)
                        {
                            if (!paragraph.IsReadonly)
                                paragraph.Document = new FlowDocument();
                        }
                }

            // Maks XML
            var orgMembers = GetOrgMembers();
            // The XML root is built once from the parent report and the organisation members; each
            // child is later written under its "Children" node.
            var MaksXml = _reportObj.AddToXml(orgMembers);
            var ChildrenNode = MaksXml.DocumentElement.SelectSingleNode("Children"); // выбрали узел Children

            // Children is replaced, not appended to, so a repeated consolidation does not
            // duplicate entries.
            _reportObj.Children = new List<Child>();

            // для хранения результаиов пересчета консолидации процентов по всем детям
            Dictionary<Cell, string> _dic = new Dictionary<Cell, string>();
            foreach (var child in _allReport)
            {
                var isWord = false;
                if (child.IsLoad)
                {
                    foreach (var cur_model in _reportObj.Models)
                    {
                        // Models are matched by SheetName. A child without that sheet gives null
                        // and adds nothing for this model.
                        var child_model = child.ReportObj.Models.FirstOrDefault(o => o.SheetName == cur_model.SheetName);
                       
                        var delta_Count_columns = GetDeltaCountColumns(child.ReportObj,  child_model);

                        if (child_model != null)
                        {
                            
                            if (child_model.IsWord)
                            {
                                isWord = true;
                                foreach (var paragraphOrTable in cur_model.ParagraphOrTables)
                                {
                                    if (paragraphOrTable.Paragraph != null)
                                    {
                                        if (!paragraphOrTable.Paragraph.IsReadonly)
                                        {
                                            var cur_doc = paragraphOrTable.Paragraph.Document;
                                            // A single paragraph is matched by Number against the
                                            // child's single paragraphs only, and the first match
                                            // is appended.
                                            var child_paragraphOrTable = child_model.ParagraphOrTables.FirstOrDefault(o => o.Paragraph != null && paragraphOrTable.Number == o.Paragraph.Number);
                                            if (child_paragraphOrTable != null) AddDocument(child.Name, cur_doc, child_paragraphOrTable.Paragraph.Document);
                                        }
                                    }
                                    else
                                        foreach (var paragraph in paragraphOrTable.Paragraphs)
                                        {
                                            if (!paragraph.IsReadonly)
                                            {
                                                var cur_doc = paragraph.Document;

                                                // A table paragraph is matched by Number against the
                                                // paragraphs of every child table, and each match is
                                                // appended, so equal numbers in several child tables
                                                // all contribute.
                                                var child_paragraphOrTables = child_model.ParagraphOrTables.Where(o => o.Paragraphs.Count > 0).ToList();
                                                foreach (var child_paragraphOrTable in child_paragraphOrTables)
                                                {
                                                    foreach (var child_paragraph in child_paragraphOrTable.Paragraphs)
                                                    {
                                                        if (child_paragraph != null && child_paragraph.Number == paragraph.Number) AddDocument(child.Name, cur_doc, child_paragraph.Document);
                                                    }
                                                }
                                            }
                                        }
                                }
                            }
                            else
                            {
                                // Only cells with RealColumn above zero or marked as result values
                                // are added; the rest keep their template content.
                                foreach (var cell in cur_model.Cells.Where(o => o.RealColumn > 0 || o.IsResultValue))
                                {
                                    // Cells are paired by Row and Column, so the child's layout
                                    // must match the parent's for the sums to line up.
                                    var child_cell = child_model.Cells.FirstOrDefault(o => o.Row == cell.Row && o.Column == cell.Column);
                                    if (child_cell != null)
                                    {
                                        // Values are added as integers through ToInt and stored
                                        // back as text, e.g. "12" plus "30" gives "42".
                                        cell.Value = (cell.Value.ToInt() + child_cell.Value.ToInt()).ToString();
                                        // The parent cell is marked as having a child error when
                                        // the child cell passes IsResolve against the stored
                                        // PwdResponses, or falls under a red conditional format.
                                        if (child_cell.IsResolve(LocalStorage.Storage.Instance.PwdResponses) || ConditionalRed(child_model, child_cell)) cell.IsErrorChild = true;

                                        // For SumPercent cells the plain sum is replaced by a
                                        // recomputed percentage. SumPercent reads every loaded
                                        // child, so the result is the same whichever child
                                        // triggers it.
                                        if (cell.ConsolidateMethod == "SumPercent" && !_dic.ContainsKey(cell))
                                        {
                                            cell.Value = SumPercent(cur_model, _allReport, cell).ToString();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // AddDocument moves blocks out of the child's documents, so a child that held Word
                // content is reloaded from its file before being written to XML.
                if (isWord) child.ReportObj = new ReportObjLocal(_files[child.Code]).ro;

                // Each child is written with its current ReportObj, whether loaded or not.
                child.AddToXmlChild(MaksXml, ChildrenNode, GetOrgMembers()); // запишем в Xml'
                _reportObj.Children.Add(child);
            }
        }

        /// <summary>
        /// Returns a whole-number percentage for _cell. The percentages of a group of cells are
        /// averaged over the children, adjusted one point at a time until the group adds up to
        /// exactly 100, and the share of _cell is returned.
        /// </summary>
        private static int SumPercent(Model _cur_model, List<Child> _childs, Cell _cell)
        {
            // [.5C.],[-1C.5]
            var formulas = _cell.ConsolidateMethodArg.Split(';'); // получили все формулы 
            var pairs = new List<Pair<Cell, int>>();
            foreach (var f in formulas)
            {
                // Each formula holds a relative offset: the first character is skipped, and the
                // text up to 'C' is the row offset while the text after it is the column offset.
                // Example: "R[-1]C[2]" on a cell at row 10, column 3 refers to row 9, column 5.
                var row = _cell.Row + f.Substring(1, f.IndexOf('C') - 1).Replace("[", "").Replace("]", "").ToInt();
                var column = _cell.Column + f.Substring(f.IndexOf('C') + 1).Replace("[", "").Replace("]", "").ToInt();

                // Offsets that point to no existing parent cell are dropped from the group.
                var cell = _cur_model.Cells.FirstOrDefault(o => o.Row == row && o.Column == column);
                if (cell != null)
                {
                    pairs.Add(new Pair<Cell, int>(cell, 0));
                }
            }

            // Only children that are loaded and have a value above zero in at least one group cell
            // take part; each such child model is added once, thanks to the break.
            var childs = new List<Model>();
            foreach (var child in _childs)
            {
                if (!child.IsLoad) continue;

                var cur_model = child.ReportObj.Models.FirstOrDefault(o => o.SheetName == _cur_model.SheetName);
                if (cur_model.IsWord) continue;

                foreach (var pair in pairs)
                {
                    var cell = cur_model.Cells.FirstOrDefault(o => o.Row == pair.First.Row && o.Column == pair.First.Column);
                    if (cell != null) if (cell.Value.ToInt() > 0) { childs.Add(cur_model); break; }
                }
            }

            // With no contributing child, the percentage is 0; this also covers an empty group.
            if (childs.Count < 1) return 0;

            for (int i = 0; i < pairs.Count; i++)
            {
                var pair = pairs[i];

                int average = 0;
                foreach (var child in childs)
                {
                    var cell = child.Cells.FirstOrDefault(o => o.Row == pair.First.Row && o.Column == pair.First.Column);
                    average += cell.Value.ToInt();
                }

                // The average is rounded with Math.Round's default midpoint rule, so 2.5 becomes 2
                // and 3.5 becomes 4. Example: values 30 and 35 over two children give 32.5, which
                // rounds to 32.
                average = Convert.ToInt32(Math.Round(Convert.ToDouble(average) / childs.Count));
                pairs[i] = new Pair<Cell, int>(pair.First, average);
            }

            // итерационная проверка
            for (int i = 0, k = 0, sum = pairs.Sum(o => o.Second); sum != 100; k++)
            {
                // When the total is above 100, one point is taken off a member per pass. The first
                // pass targets the last member and later passes move backwards, skipping a member
                // already at zero. Example: 34, 34, 33 gives 101, so the last member drops to 32.
                if (sum > 100)
                {
                    for (int p = 0, q = 0; q < pairs.Count; q++)
                    {
                        var pair = pairs[q];
                        if (p + i == pairs.Count - 1) // первый раз всегда последний
                        {
                            if (pair.Second > 0) { pairs[q] = new Pair<Cell, int>(pair.First, pair.Second - 1); break; }
                        }

                        p++;
                    }

                    i++;
                    // The position wraps around, so the passes go round the group until the total
                    // reaches 100.
                    if (i >= pairs.Count) i = 0;
                    sum = pairs.Sum(o => o.Second);
                }
                else
                {
                    for (int p = 0, q = 0; q < pairs.Count; q++)
                    {
                        var pair = pairs[q];
                        // On the first pass this matches the first member. Later passes move
                        // forward, and members at zero are passed over unless none is above zero.
                        if (p == i)
                        {
                            if (pair.Second > 0 || !pairs.Any(o => o.Second > 0)) { pairs[q] = new Pair<Cell, int>(pair.First, pair.Second + 1); break; }
                            else i++;
                        }

                        p++;
                    }

                    i++;
                    // Example of the raising branch: three averages of 33 give 99, and the first
                    // pass raises the first member to 34, giving 100.
                    if (i >= pairs.Count) i = 0;
                    sum = pairs.Sum(o => o.Second);
                }
            }

            foreach (var pair in pairs)
            {
                // Cells are compared with Equals, so _cell gets a value here only if one of its
                // own formulas points at itself; otherwise the result is 0.
                if (pair.First.Equals(_cell)) return pair.Second;
            }

            return 0;
        }

        /// <summary>
        /// Appends the child document's content under a bold heading with the child's name, but
        /// only if the child typed something beyond the template prompts.
        /// </summary>
        private static void AddDocument(string _name, FlowDocument _cur_doc, FlowDocument _child_doc)
        {
            var isValue = false;
            // Only Paragraph blocks are inspected, together with their direct Runs and the Runs
            // inside a Span. Text in other blocks or deeper nesting does not count as a value.
            foreach (var block in _child_doc.Blocks)
            {
                var paragraph = block as Paragraph;
                if (paragraph != null)
                {
                    foreach (var inline in paragraph.Inlines)
                    {
                        var run = inline as Run;
                        if (run != null)
                        {
                            if (!string.IsNullOrEmpty(run.Text))
                            {
                                // The fixed prompt texts and the ellipsis are removed before the
                                // check, so a paragraph holding only the template counts as empty.
                                var text = run.Text.Replace("Описание проблемы или вопроса, требующего решения, 1:", "").
                                                    Replace("Укажите предложения по ее решению (при наличии):", "").
                                                    Replace("Описание проблемы или вопроса, требующего решения, 2:", "").
                                                    Replace("Укажите предложения по ее решению (при наличии):", "").
                                                    Replace("…", "").
                                                    Trim();

                                if (!text.IsNullOrEmpty())
                                {
                                    isValue = true;
                                }
                            }
                        }
                        else
                        {
                            var span = inline as Span;
                            if (span != null)
                            {
                                foreach (var inline2 in span.Inlines)
                                {
                                    run = inline2 as Run;
                                    if (run != null)
                                    {
                                        if (!string.IsNullOrEmpty(run.Text))
                                        {
                                            var text = run.Text.
                                             Replace("Описание проблемы или вопроса, требующего решения, 1:", "").
                                             Replace("Укажите предложения по ее решению (при наличии):", "").
                                             Replace("Описание проблемы или вопроса, требующего решения, 2:", "").
                                             Replace("Укажите предложения по ее решению (при наличии):", "").
                                             Replace("…", "").
                                             Trim();

                                            if (!text.IsNullOrEmpty())
                                            {
                                                isValue = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (isValue)
            {
                // The heading paragraph with the child's name goes in before the moved blocks.
                var p = new Paragraph() { FontWeight = FontWeights.Bold };
                p.Inlines.Add(string.Format("{0}:", _name));
                Block b = p;
                _cur_doc.Blocks.Add(b);


                // Repeats once for each original block and takes the first block every time,
                // because each block added to the parent leaves the child document.
                for (int i = 0, count = _child_doc.Blocks.Count; i < count; i++)
                {
                    var result = _child_doc.Blocks.FirstBlock;
                    if (result != null) _cur_doc.Blocks.Add(result);
                }
            }
        }

        /// <summary>
        /// Проверяет на условное оформление краэного цвета
        /// </summary>
        /// <param name="_model"></param>
        /// <param name="_cell"></param>
        /// <returns></returns>
        private static Boolean ConditionalRed(Model _model, Cell _cell)
        {
            // Returns true when the cell lies inside a conditional-format range whose condition is
            // true for it and whose colour is red.
            foreach (var cf in _model.ConditionalFormattings)
            {
                // Ranges are comma-separated, and each is either one "RxCy" address or a
                // "start:end" pair that forms a rectangle.
                var ranges = cf.Range.Split(',');
                foreach (var range in ranges)
                {
                    string r_start, r_end;
                    if (range.IndexOf(':') > 0)
                    {
                        r_start = range.Substring(0, range.IndexOf(':'));
                        r_end = range.Substring(range.IndexOf(':') + 1);
                    }
                    else r_start = r_end = range;

                    // The row is the text between the first character and 'C', and the column is
                    // the text after 'C'.
                    var row_start = r_start.Substring(1, r_start.IndexOf('C') - 1).ToInt();
                    var column_start = r_start.Substring(r_start.IndexOf('C') + 1).ToInt();

                    var row_end = r_end.Substring(1, r_end.IndexOf('C') - 1).ToInt();
                    var column_end = r_end.Substring(r_end.IndexOf('C') + 1).ToInt();

                    // The bounds are inclusive; e.g. "R2C1:R5C3" covers rows 2 to 5 and columns 1
                    // to 3.
                    if (_cell.Row >= row_start && _cell.Row <= row_end && _cell.Column >= column_start && _cell.Column <= column_end)
                    {
                        foreach (var cond in cf.Conditional)
                        {
                            var mss = cond.Value;
                            // The condition text is turned into postfix tokens so that its cell
                            // references can be replaced by values before it is evaluated.
                            var mas = PostfixNotationExpression.ConvertToPostfixNotation(mss);
                            for (int i = 0; i < mas.Length; i++)
                            {
                                // Tokens that are not standard operators and start with "R" are
                                // treated as cell references.
                                if (PostfixNotationExpression.standart_operators.FirstOrDefault(o => o == mas[i]) == null)
                                {
                                    if (mas[i].StartsWith("R"))
                                    {
                                        // References are resolved relative to the cell being
                                        // checked through FindRowAndColumn, so one rule applies to
                                        // every cell in its range.
                                        var row_column = FindRowAndColumn(mas[i], _cell.Row, _cell.Column);

                                        var cell = _model.Cells.FirstOrDefault(o => o.Row == row_column.First && o.Column == row_column.Second);
                                        // A referenced cell whose value is null is read as "0",
                                        // while a reference to a missing cell stays as it is.
                                        if (cell != null) mas[i] = cell.Value ?? "0";
                                    }
                                }
                            }

                            // Colours are compared by their ToString text against the red of
                            // System.Drawing.Color.
                            if (Convert.ToBoolean(PostfixNotationExpression.Result(mas)))
                                if (cond.Color.ToString() == System.Drawing.Color.Red.ToString()) return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Расчет консолидированного отчета
        /// </summary>
        /// <param name="_reportObj"></param>
        /// <param name="_treeUser"></param>
        /// <returns></returns>
        public static ReportObj SumReport(ReportObj _reportObj, Member _treeUser)
        {
            // Runs consolidation without the window: no confirmation, no save and no UI updates.
            var allReport = new List<Child>();
            var files = new Dictionary<string, string>();

            // AddChild walks the member tree, so children of transit members are included as well.
            foreach (var child in _treeUser.Children) AddChild(_reportObj, allReport, files, child);
            SumStatic(_reportObj, allReport, files);

            allReport.Clear();

            // The same ReportObj is returned after being changed in place.
            return _reportObj;
        }

        private static void AddChild(ReportObj _reportObj, List<Child> _allReport, Dictionary<string, string> _files, Member _child)
        {
            // Members with a RetroDate are left out entirely, not even listed as missing.
            if (_child.RetroDate != null) return; // пропустим, если указана ретро дата - т.е. текущему кабинету доступ закрыт
            // A transit member adds no entry of its own; its children are added recursively in its
            // place.
            if (_child.IsTransit) { foreach (var ch in _child.Children) AddChild(_reportObj, _allReport, _files, ch); } // если транзитный - разверним
            else
            {
                // Uses the same file-name pattern as cSum, resolved through the static lookup.
                var fileFlt = string.Format("{0}${1}${2}${3}$*{4}", _reportObj.Models_Name, _reportObj.Models_Revision, _child.Code, _reportObj.GetPeriod(), ".rptm");
                var file = GetActualFileNameStatic(fileFlt);
                if (file != null)
                {
                    var ro = new ReportObjLocal(file).ro;

                    _allReport.Add(new Child(ro, _child.Name, _child.Code, true));
                    _files.Add(_child.Code, file);
                }
                else
                    _allReport.Add(new Child(null, _child.Name, _child.Code, false));
            }
        }

        private void cCanSum(object sender, CanExecuteRoutedEventArgs e)
        {
            // This runs on each CanExecute query and hides the button every time; e.CanExecute is
            // not set here.
            B_Sum.Visibility = Visibility.Hidden; // если хидден, то скроем строку, где Консолидация Данных, а если Visible, то покажем
        }

        private void cComment(object sender, ExecutedRoutedEventArgs e)
        {
            // Looks for the focused TextBox in the grid of the selected tab, then edits the
            // comment of the matching cell and updates the comment icon next to it.
            if (Tab != null && Tab.SelectedItem != null)
            {
                var ti = (TabItem)Tab.SelectedItem;
                if (ti.Content is DockPanel)
                {
                    var dp = (DockPanel)ti.Content;

                    // The layout is taken as given: the DockPanel's second child is a ScrollViewer
                    // holding a Grid whose children are all Borders, and the casts throw
                    // otherwise.
                    var sv = (ScrollViewer)dp.Children[1];
                    var gr = (Grid)sv.Content;
                    var cells = gr.Children.Cast<UIElement>().ToArray();

                    foreach (var elem in cells)
                    {
                        var u = ((Border)elem).Child;

                        var tb = u as TextBox;
                        StackPanel sp = null;

                        // A cell that already has a comment holds a StackPanel with an icon and
                        // the TextBox.
                        if (tb == null)
                        {
                            sp = u as StackPanel;
                            if (sp != null)
                            {
                                // A StackPanel with a single child is not searched, so its TextBox
                                // is not found.
                                if (sp.Children.Count > 1)
                                {
                                    foreach (var uElem in sp.Children)
                                    {
                                        tb = uElem as TextBox;
                                        if (tb != null) break;
                                    }
                                }
                            }
                        }

                        if (tb != null)
                        {
                            if (tb.IsFocused)
                            {
                                // Only the focused TextBox is handled; the loop goes on over the
                                // other elements without acting on them.
                                var cell = GetCurCell(tb, false);
                                var ac = new AddComment(cell.Comment ?? "");
                                ac.ShowDialog();

                                // The dialog's Value is stored even when it is empty, which
                                // removes the comment.
                                cell.Comment = ac.Value;

                                if (!string.IsNullOrEmpty(cell.Comment))
                                {
                                    // A plain TextBox gets wrapped in a new StackPanel with an
                                    // icon.
                                    if (sp == null) ReplaceTextBoxOnStackPanel((Border)elem, tb, cell.Comment);
                                    else
                                    {
                                        // If the StackPanel already shows an icon at index 0, only
                                        // its tooltip is updated.
                                        var im = sp.Children[0] as Image;
                                        if (im != null) im.ToolTip = cell.Comment;
                                        else
                                        {
                                            // Otherwise an icon is inserted in front, and the
                                            // TextBox is narrowed by 32 to make room for it.
                                            var imFloat = new Image() { Source = new BitmapImage(new Uri("images/Help32.png", UriKind.Relative)), Width = 16, Height = 16, ToolTip = cell.Comment };
                                            imFloat.MouseDown += ImOnMouseDown;
                                            sp.Children.Insert(0, imFloat);
                                            tb.Width = ((Border)elem).ActualWidth - 32;
                                        }
                                    }
                                }
                                else
                                {
                                    // An empty comment removes the StackPanel wrapper, but only
                                    // where one exists.
                                    if (sp != null) RemoveStackPanel((Border)elem);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void ReplaceTextBoxOnStackPanel(Border _border, TextBox _textBox, string _value)
        {
            var image = new Image() { Source = new BitmapImage(new Uri("images/Help32.png", UriKind.Relative)), Width = 16, Height = 16, ToolTip = _value };
            image.MouseDown += ImOnMouseDown;

            var sp = new StackPanel() { Orientation = Orientation.Horizontal };

            // The Border's child is replaced first, which takes the TextBox out of the Border so
            // it can be added to the StackPanel; WPF allows an element only one parent.
            _border.Child = sp;
            sp.Children.Add(image);
            sp.Children.Add(_textBox);

            // The TextBox is narrowed by the 16-pixel width of the icon so that both fit within
            // the Border.
            _textBox.Width = _border.ActualWidth - 16;
        }

        private void cCanComment(object sender, CanExecuteRoutedEventArgs e)
        {
            // A comment can be edited only with a current cell, a valid file and a report whose
            // IsSuccess is false.
            e.CanExecute = GetCurCell(false) != null && ReportObj.IsValidFile && !ReportObj.IsSuccess;
        }

        private void cFindChildError(object sender, ExecutedRoutedEventArgs e)
        {
            var cell = GetCurCell(false);
            // The viewer gets the report, the current cell and whether the user header is shown,
            // and opens modally over this window.
            var res = new MonitoringInput.ChildResponce.ChildResponceViewer(ReportObj, cell, IsUserHeader == Visibility.Visible) { Owner = this };
            res.ShowDialog();
        }
    }
}
