/*
 * Command handlers on the report window for rejecting a report, printing it and printing its list
 * of violations. Rejecting reads the saved report file, builds an error-notification ticket
 * addressed to the report's sender, writes it to that distribution member's upload folder and
 * records it in local storage. Printing sends a Word model to Word paragraph by paragraph. It
 * sends table models to a new Excel workbook, one sheet per model, with a barcode of the report
 * checksum placed at cell A1; PrintSum also appends columns taken from loaded child reports.
 * PrintRange and TypeText turn WPF style setters into Excel and Word formatting, and the
 * CanExecute handlers decide which commands are enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Converter;
using EAN13Lib;
using LocalStorage;
using MonitoringInput.Distribute;
using MonitoringInput.ExternalData;
using ReportData;
using Utils;
using WordWork;
using Excel = Microsoft.Office.Interop.Excel;

namespace MonitoringInput
{
    /// <summary>
    /// Логика взаимодействия для Report.xaml
    /// </summary>
    public partial class ReportWindow
    {
        #region Обработчики событий
        /// <summary>
        /// Обработчик события кнопки Отказать в проверке
        /// </summary>
        private void cRejectReport(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The report is re-read from its saved file in the report folder, so the ticket's
            // SourceData and addressee come from the stored file rather than from the window's
            // edited state.
            string path = Path.Combine(ConfigHelper.ReportFolder, ReportObj.GetFileName());
            Converter.Data.Report tmpReport = GetReportInfo(path);

            // The ticket goes the reverse way: the current user's organization is the sender, and
            // the report's sender becomes the addressee.
            Converter.Data.Ticket ticket = new Converter.Data.Ticket {
                Id = Guid.NewGuid(),
                NameFrom = RunUser.OrganizationName,
                IdFrom = RunUser.IdOrganization,
                CodeFrom = RunUser.Code,
                IdTo = tmpReport.IdFrom,
                NameTo = tmpReport.NameFrom,
                CodeTo = tmpReport.CodeFrom,
                TicketType = TicketTypeEnum.NotifyError, 
                CreationDate = DateTime.Now, 
                SourceData = tmpReport
            };

            // The rejection goes into the upload folder of the member whose Id matches the
            // report's sender, compared without regard to case. If there is no match, the user is
            // told and nothing is written.
            var distributeMember = ConfigHelper.DistributeMembers.FirstOrDefault(o => o.Id.ToLower() == ReportObj.SendingData_Sender_Id.ToString().ToLower());
            if (distributeMember == null)
            {
                MessageBox.Show("Не найден участник распределения", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The file name comes from the ticket, so a second rejection of the same ticket name
            // lands on the same path and triggers the overwrite question below.
            ExchangeFolder receiveFolder = distributeMember.UploadFolder;
            string dir = receiveFolder.FullName;
            string fileName = Path.Combine(dir, ticket.FileName);
            // Answering No leaves the existing file alone and returns before anything is stored;
            // answering Yes falls through to the save below.
            if (File.Exists(fileName))
            {
                if (MessageBox.Show("Файл " + fileName + " уже существует!\r" +
                                "Обновить существующий файл?", "Сохранение файла", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    ticket.SaveToFile(dir);
                    //Копируем и Инфу и сформированный файл в папку входящих у получателя
                }
                else return;
            }
            ticket.SaveToFile(dir);

            // The ticket is kept in the sent-tickets list and the whole storage is saved right
            // away, so the record survives even if the window is closed.
            Storage.Instance.Tickets.Send.Add(ticket);
            Storage.Instance.Save();

            MessageBox.Show(string.Format("Сообщение об отклонении отчета сформировано.\r{0}", ""), "Проверка отчета",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Обработчик события отображения кнопки Отказать в проверке
        /// </summary>
        private void cCanRejectReport(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Only the organization that received the report may reject it; with no logged-in user
            // the command stays disabled.
            e.CanExecute = RunUser != null && RunUser.IdOrganization == ReportObj.SendingData_Receiver_Id;
        }

        /// <summary>
        /// Обработчик события кнопки Печать отчета
        /// </summary>
        private void cPrint(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Выходим из checkbox, чтобы сработал коммит значения в ячейке
            CB_Empty.Focus();
            Cursor = System.Windows.Input.Cursors.Wait;

            Model Cur_Model = GetCurrentModel();
            
            // The consolidated question is asked only for a table model of a report with child
            // reports. On Yes, PrintSum does the whole job and this handler returns without
            // printing the single report.
            if (ReportObj.Children.Count > 0 && !Cur_Model.IsWord)
            {
                if (MessageBox.Show("Печатать консолидированный отчет?", "Печать отчета",
                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Cursor = System.Windows.Input.Cursors.Wait;
                    PrintSum();
                    Cursor = System.Windows.Input.Cursors.Arrow;
                    return;
                }    
            }

            Cursor = System.Windows.Input.Cursors.Wait;
           
            // A Word model is typed into a new Word document in model order; any other model goes
            // to Excel below.
            if (Cur_Model.IsWord)
            {
                TWordWork W = TWordWork.GetWordWork();

                W.AddDocument("");

                foreach (ReportData.ParagraphOrTable item in Cur_Model.ParagraphOrTables)
                {
                    if (item.Paragraph != null)
                    {
                        // Read-only paragraphs are typed from their plain Text; editable ones take
                        // the text of their FlowDocument (see PrintRTF). Both use the paragraph's
                        // style setters for formatting.
                        if (item.Paragraph.IsReadonly)
                            TypeText(W, item.Paragraph);
                        else
                            PrintRTF(W, item.Paragraph); //иначе выводим содержимое RTF  
                    }
                    else if (item.Paragraphs != null && item.Paragraphs.Count > 0)
                    {
                        // A group of paragraphs becomes a one-column table with one row per
                        // paragraph, filled top to bottom by moving to the next cell after each
                        // paragraph.
                        W.AddTable(item.Paragraphs.Count, 1);

                        foreach (Paragraph item_p in item.Paragraphs)
                        {
                            if (item_p.IsReadonly)
                                TypeText(W, item_p);
                            else
                                PrintRTF(W, item_p); //иначе выводим содержимое RTF  

                            W.NextCell();
                        }

                        // DeleteRows is called once the cursor has moved past the last filled
                        // cell.
                        W.DeleteRows();
                    }

                    // Each item, whether a paragraph or a table, is followed by a paragraph break
                    // so the next item starts on a new line.
                    W.PressEnter();
                }               

                // Word is shown only after all content has been typed.
                W.Visible = true;
                MessageBox.Show(string.Format("Отчет сформирован и передан в Word.\r{0}", "Перейдите в Word"), "Печать отчета",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                EAN13Utils eu= new EAN13Utils();
                // The report checksum is left-padded with zeros to twelve characters before the
                // barcode is built, so "4567" becomes "000000004567". The same image is placed on
                // every sheet.
                byte[] barField = eu.GetData(Cur_ReportObj.ReportObj.Properties_CheckSum.PadLeft(12, '0'), 200, 50, false);
                MemoryStream ms= new MemoryStream(barField);
                System.Drawing.Image im= System.Drawing.Image.FromStream(ms);

                // Excel stays hidden while sheets are filled and is shown once the workbook is
                // complete.
                Excel.Application excel = new Excel.ApplicationClass();
                excel.Visible = false;


                // The workbook is created through late-bound InvokeMember calls; the new
                // workbook's first worksheet is taken the same way below.
                var workbooks = (Excel.Workbooks)excel.GetType().InvokeMember("Workbooks", System.Reflection.BindingFlags.GetProperty,
                                                                       null, excel, null);

                object newbook = workbooks.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, workbooks, null);

                object worksheets = newbook.GetType().InvokeMember("Worksheets", System.Reflection.BindingFlags.GetProperty, null, newbook, null);
                
                Excel.Worksheet prevSheet = null;
                // Word models are skipped, so the workbook holds one sheet per table model, named
                // after the model's SheetName.
                foreach (ReportData.Model item_model in Cur_ReportObj.ReportObj.Models.Where(o => !o.IsWord))
                {
                    // The first model uses the first worksheet; each following model gets a new
                    // sheet added after the previous one.
                    Excel.Worksheet sheet = prevSheet == null
                        ? (Excel.Worksheet)worksheets.GetType().InvokeMember("Item", System.Reflection.BindingFlags.GetProperty, null, worksheets, new object[] { 1 })
                        : (Excel.Worksheet)excel.Worksheets.Add(Type.Missing, prevSheet, Type.Missing, Type.Missing);
                    sheet.Name = item_model.SheetName;
                    prevSheet = sheet;

                    AddBarcode(sheet, im);

                    foreach (ReportData.Cell cell in item_model.Cells)
                    {
                        // Only columns left of Columns - Delta_Count_columns are printed. With
                        // Columns 10 and Delta_Count_columns 2, model columns 0 to 7 are printed.
                        if (cell.Column < item_model.Columns - Delta_Count_columns)
                        {
                            int j = cell.ColumnSpan;
                            // A span that would cross the printed width is cut back. Continuing
                            // the example, a cell at column 6 with span 4 ends at 10, past 8, so j
                            // becomes 10 - 6 - 2 = 2.
                            if (j > 1 && (cell.Column + j) > item_model.Columns - Delta_Count_columns)
                                j = item_model.Columns - cell.Column - Delta_Count_columns;
                            
                            // Model rows and columns start at zero and Excel's at one. A cell at
                            // row 0, column 6 with RowSpan 2 and j 2 covers Excel rows 1 to 2 and
                            // columns 7 to 8.
                            Excel.Range range = sheet.get_Range(sheet.Cells[cell.Row + 1, cell.Column + 1], sheet.Cells[cell.Row + cell.RowSpan, cell.Column + j]);
                            PrintRange(range, cell);
                        }
                    }

                
                }
                
                excel.Visible = true;
                MessageBox.Show(string.Format("Отчет сформирован и передан в Excel.\r{0}", "Перейдите в Excel"), "Печать отчета",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Builds the consolidated Excel workbook. Each parent sheet is printed as in cPrint, and
        /// then columns from each loaded child report with a sheet of the same name are appended to
        /// its right.
        /// </summary>
        private void PrintSum()
        {
            // Выходим из checkbox, чтобы сработал коммит значения в ячейке
            CB_Empty.Focus();
            Cursor = System.Windows.Input.Cursors.Wait;

            Model Cur_Model = GetCurrentModel();

            // Only table models can be consolidated; for a Word model the user just gets a message
            // and nothing is printed.
            if (Cur_Model.IsWord)
            {
                MessageBox.Show("Печать консолидированного отчета в Word находится в разработке", "В разработке",
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                EAN13Utils eu = new EAN13Utils();
                // Unlike cPrint, the barcode here is built from ReportObj's checksum.
                byte[] barField = eu.GetData(ReportObj.Properties_CheckSum.PadLeft(12, '0'), 200, 50, false);
                MemoryStream ms = new MemoryStream(barField);
                System.Drawing.Image im = System.Drawing.Image.FromStream(ms);

                Excel.Application excel = new Excel.ApplicationClass();
                excel.Visible = false;


                var workbooks = (Excel.Workbooks)excel.GetType().InvokeMember("Workbooks", System.Reflection.BindingFlags.GetProperty,
                                                                       null, excel, null);

                object newbook = workbooks.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, workbooks, null);

                object worksheets = newbook.GetType().InvokeMember("Worksheets", System.Reflection.BindingFlags.GetProperty, null, newbook, null);

                Excel.Worksheet prevSheet = null;
                foreach (ReportData.Model item_model in ReportObj.Models.Where(o => !o.IsWord))
                {
                    Excel.Worksheet sheet = prevSheet == null
                        ? (Excel.Worksheet)worksheets.GetType().InvokeMember("Item", System.Reflection.BindingFlags.GetProperty, null, worksheets, new object[] { 1 })
                        : (Excel.Worksheet)excel.Worksheets.Add(Type.Missing, prevSheet, Type.Missing, Type.Missing);
                    sheet.Name = item_model.SheetName;
                    prevSheet = sheet;

                    AddBarcode(sheet, im);

                    foreach (ReportData.Cell cell in item_model.Cells)
                    {
                        if (cell.Column < item_model.Columns - Delta_Count_columns)
                        {
                            int j = cell.ColumnSpan;
                            if (j > 1 && (cell.Column + j) > item_model.Columns - Delta_Count_columns)
                                j = item_model.Columns - cell.Column - Delta_Count_columns;

                            Excel.Range range = sheet.get_Range(sheet.Cells[cell.Row + 1, cell.Column + 1], sheet.Cells[cell.Row + cell.RowSpan, cell.Column + j]);
                            PrintRange(range, cell);
                        }
                    }

                    // Running count of Excel columns already filled on the current sheet. It
                    // starts at the parent's printed width, and each child's columns are placed
                    // right after it.
                    int read_only_col_digit = item_model.Columns - Delta_Count_columns;
                    int count_sheet = 0;

                    // Children that are not loaded are skipped, as are those without a model whose
                    // SheetName matches the parent sheet.
                    foreach (Child item_child in ReportObj.Children.Where(o => o.IsLoad))
                    {
                        ReportData.Model item_child_model =
                            item_child.ReportObj.Models.FirstOrDefault(o => o.SheetName == item_model.SheetName);
                        if (item_child_model == null) continue;

                        // Each child has its own count of trailing unprinted columns, worked out
                        // from the child's own report and model.
                        int item_child_Delta_Count_columns = GetDeltaCountColumns(item_child.ReportObj, item_child_model);

                        // Once the running count passes 250, the child is printed whole on a new
                        // sheet named SheetName_1, SheetName_2 and so on. Later children are
                        // appended to that new sheet.
                        if (read_only_col_digit > 250) // Если ячек больше 250 листов, то вынес следующий в новый лист
                        {
                            count_sheet++;

                            sheet = (Excel.Worksheet)excel.Worksheets.Add(Type.Missing, sheet, Type.Missing, Type.Missing);
                            sheet.Name = item_model.SheetName + "_" + count_sheet;
                            prevSheet = sheet;

                            AddBarcode(sheet, im);

                            foreach (ReportData.Cell cell in item_child_model.Cells)
                            {
                                if (cell.Column < item_child_model.Columns - item_child_Delta_Count_columns)
                                {
                                    int j = cell.ColumnSpan;
                                    if (j > 1 && (cell.Column + j) > item_child_model.Columns - item_child_Delta_Count_columns)
                                        j = item_child_model.Columns - cell.Column - item_child_Delta_Count_columns;

                                    Excel.Range range = sheet.get_Range(sheet.Cells[cell.Row + 1, cell.Column + 1], sheet.Cells[cell.Row + cell.RowSpan, cell.Column + j]);
                                    PrintRange(range, cell);
                                }
                            }

                            // On a new sheet, the running count restarts at the printed width of
                            // the child just placed there.
                            read_only_col_digit = item_child_model.Columns - item_child_Delta_Count_columns;
                        }
                        else
                        {
                            // The child's columns are located relative to the first cell whose
                            // value starts with "1.". A child with no such cell adds nothing and
                            // does not move the running count.
                            Cell cell_digit = item_child_model.Cells.FirstOrDefault(o => o.Value != null && o.Value.StartsWith("1."));
                            if (cell_digit != null)
                            {
                                foreach (Cell cell in item_child_model.Cells)
                                {
                                    // Takes the 4 - childDelta columns to the right of that cell.
                                    // With cell_digit at column 5 and childDelta 0, these are
                                    // columns 6 to 9.
                                    if (cell.Column > cell_digit.Column && cell.Column <= cell_digit.Column + (4 - item_child_Delta_Count_columns))
                                    {
                                        int j = cell.ColumnSpan;
                                        if (j > 1 && (cell.Column + j) > item_child_model.Columns - item_child_Delta_Count_columns)
                                            j = item_model.Columns - cell.Column - item_child_Delta_Count_columns;

                                        // The shift puts the column right after cell_digit at
                                        // Excel column read_only_col_digit + 1. With
                                        // read_only_col_digit 10 and cell_digit at 5, model column
                                        // 6 goes to Excel column 11 and column 9 to column 14.
                                        Excel.Range range = sheet.get_Range(sheet.Cells[cell.Row + 1, cell.Column + 1 + read_only_col_digit - cell_digit.Column - 1], sheet.Cells[cell.Row + cell.RowSpan, cell.Column + j + read_only_col_digit - cell_digit.Column - 1]);
                                        PrintRange(range, cell);
                                    }
                                }
                                // Advances past the columns just added. In the example the count
                                // goes from 10 to 14, so the next child starts at column 15.
                                read_only_col_digit = read_only_col_digit + (4 - item_child_Delta_Count_columns);
                            }
                        }

                    }


                }

                excel.Visible = true;
                MessageBox.Show(string.Format("Отчет сформирован и передан в Excel.\r{0}", "Перейдите в Excel"), "Печать отчета",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Places the barcode image at the top-left of cell A1 on the given sheet and sets row 1's
        /// height to match.
        /// </summary>
        private static void AddBarcode(Excel.Worksheet _workSheet, System.Drawing.Image _im)
        {
            Excel.Range cell = _workSheet.get_Range("A" + 1, "A" + 1);

            float x1, y1, x2, y2;
            float stepX = 0.7468355F; //1/1.34 - коэффициент масштабирования

            // The image has to exist as a file for Shapes.AddPicture. It is saved under a fixed
            // name in the system folder and overwritten on each call.
            string _file = System.IO.Path.Combine(ConfigHelper.SystemFolder, "tmpPicForPrintExcel");
            _im.Save(_file);

            // The picture's position comes from A1's Left and Top, and its width and height from
            // the image size times stepX.
            x1 = (float)(double)cell.Left;
            y1 = (float)(double)cell.Top;
            x2 = stepX * _im.Width;
            y2 = stepX * _im.Height;
            
            //picture size is bigger than max row height. so it will be set max
            if (_im.Height < 409)
                cell.RowHeight = stepX * _im.Height;
            else 
                cell.RowHeight = 409;
            
            // LinkToFile is false and SaveWithDocument is true, so the picture is embedded in the
            // workbook. That is why the temporary file can be deleted right after.
            _workSheet.Shapes.AddPicture(_file,
                                     Microsoft.Office.Core.MsoTriState.msoFalse,
                                     Microsoft.Office.Core.MsoTriState.msoTrue,
                                     x1,
                                     y1,
                                     x2,
                                     y2);

            //file with barcode image is deleted after adding barcode into excel
            if (System.IO.File.Exists(_file))
                System.IO.File.Delete(_file);

        }

        /// <summary>
        /// Writes one model cell into an Excel range: it merges the range, sets the number format
        /// and value, and copies the cell's style, background, borders and size.
        /// </summary>
        private static void PrintRange(Excel.Range _range, Cell _cell)
        {
            _range.Merge(Type.Missing);
            // Read-only cells that are not previous-period values are stored as text ("@"); the
            // rest get the grouped integer format "# ##0".
            _range.NumberFormat = _cell.IsReadonly && !_cell.IsPrevPeriod ? "@" : "# ##0";

            // A data cell writes its Value. Other cells with a non-empty Values list write the
            // Value of each entry joined with no separator, and the rest fall back to Value.
            if (_cell.IsData)
                _range.set_Value(Type.Missing, _cell.Value);
            else if (_cell.Values != null && _cell.Values.Count > 0)
                _range.set_Value(Type.Missing, _cell.Values.Aggregate("", (current, value) => current + value.Value));
            else
                _range.set_Value(Type.Missing, _cell.Value);

            // Each style setter whose property is handled maps to one Excel setting; other setters
            // are ignored. Wrap, bold, underline and italic are set only when on, never cleared.
            foreach (Setter item in _cell.Style.Style.Setters)
            {
                if (item.Property == TextBlock.TextAlignmentProperty)
                    _range.HorizontalAlignment = SetHorizontalAlignment((TextAlignment)item.Value);
                else if (item.Property == VerticalAlignmentProperty)
                    _range.VerticalAlignment = SetVerticalAlignment((VerticalAlignment)item.Value);
                else if (item.Property == TextBlock.TextWrappingProperty && (TextWrapping)item.Value == TextWrapping.Wrap)
                    _range.WrapText = 1;
                else if (item.Property == TextBlock.ForegroundProperty)
                {
                    System.Windows.Media.Color ss =
                        ((SolidColorBrush)item.Value).Color;
                    
                    // The blue and red channels are passed in swapped order, so ToArgb puts red in
                    // the lowest byte and blue in the third, which is the order Excel's Color
                    // value reads.
                    System.Drawing.Color color = System.Drawing.Color.FromArgb(ss.A, ss.B, ss.G, ss.R);
                    _range.Font.Color = color.ToArgb();
                }
                else if (item.Property == TextBlock.FontFamilyProperty)
                    _range.Font.Name = item.Value.ToString();
                else if (item.Property == TextBlock.FontWeightProperty && (FontWeight)item.Value == FontWeights.Bold)
                    _range.Font.Bold = true;
                else if (item.Property == TextBlock.FontSizeProperty)
                    _range.Font.Size = Convert.ToDouble(item.Value);
                else if (item.Property == TextBlock.TextDecorationsProperty && Equals(item.Value, TextDecorations.Underline))
                    _range.Font.Underline = true;
                else if (item.Property == TextBlock.FontStyleProperty && (FontStyle)item.Value == FontStyles.Italic)
                    _range.Font.Italic = true;
            }
            // A non-null Background is cast to SolidColorBrush and converted with the same channel
            // swap as the font color.
            if (_cell.Background != null)
            {
                System.Windows.Media.Color ss =
                    ((SolidColorBrush)_cell.Background).Color;
                
                System.Drawing.Color dd = System.Drawing.Color.FromArgb(ss.A, ss.B, ss.G, ss.R);
                _range.Interior.Color = dd.ToArgb();
            }

            // Each listed border is applied by its Excel border index, with its weight and line
            // style.
            if (_cell.Style.Borders != null && _cell.Style.Borders.Count > 0)
            {
                foreach (Border_ item in _cell.Style.Borders)
                {
                    _range.Borders[item.BordersIndex].Weight = item.Weight;
                    _range.Borders[item.BordersIndex].LineStyle = item.LineStyle;
                }
            }

            // Width is applied only to single-column cells, so a merged span does not resize one
            // column for the whole span. A width of 75 gives 75 * 4 / 3 = 100, then 100 / 100 *
            // 13.57 = 13.57.
            if (_cell.Width > 0 && _cell.ColumnSpan == 1)
                _range.ColumnWidth = (_cell.Width * 4 / 3)/100*13.57; // width в пикселах, а ColumnWidth в точках
            // Height is likewise applied only to cells with RowSpan 1.
            if (_cell.Height > 0 && _cell.RowSpan == 1)
                _range.RowHeight = _cell.Height;
        }
        /// <summary>
        /// Types a read-only paragraph using its own Text.
        /// </summary>
        private void TypeText(TWordWork _W, Paragraph _paragraph)
        {
            TypeText(_W, _paragraph, _paragraph.Text);
        }

        /// <summary>
        /// Types the given text into Word with formatting taken from the paragraph's style setters,
        /// and can be used for any text source.
        /// </summary>
        private void TypeText(TWordWork _W, Paragraph _paragraph, string _text)
        {
            // Null or -1 or empty values mean "not given"; they stay that way when the paragraph
            // has no style at all.
            bool? Bold = null;
            float FontSize = -1;
            bool? Underline = null;
            bool? Italic = null;
            string FontFamily = "";
            object Alignment = null;

            if (_paragraph.FontAndParagraphFormat.Style != null)
            {
                Setter setter =
                    _paragraph.FontAndParagraphFormat.Style.Setters.Cast<Setter>().FirstOrDefault(
                        o => o.Property == TextBlock.FontSizeProperty);
                // WPF font sizes are in 1/96-inch units and Word takes points, so a size of 16
                // becomes 16 * 72 / 96 = 12.
                if (setter != null)
                    FontSize = float.Parse(setter.Value.ToString()) * 72 / 96;

                setter =
                    _paragraph.FontAndParagraphFormat.Style.Setters.Cast<Setter>().FirstOrDefault(
                        o => o.Property == TextBlock.FontWeightProperty);
                // Once a style exists, a missing weight, decoration or font style becomes an
                // explicit false rather than null.
                Bold = setter != null && (FontWeight)setter.Value == FontWeights.Bold;

                setter =
                    _paragraph.FontAndParagraphFormat.Style.Setters.Cast<Setter>().FirstOrDefault(
                        o => o.Property == TextBlock.TextDecorationsProperty);
                Underline = setter != null && setter.Value.Equals(TextDecorations.Underline);

                setter =
                    _paragraph.FontAndParagraphFormat.Style.Setters.Cast<Setter>().FirstOrDefault(
                        o => o.Property == TextBlock.FontStyleProperty);
                Italic = setter != null && (FontStyle)setter.Value == FontStyles.Italic;

                setter =
                    _paragraph.FontAndParagraphFormat.Style.Setters.Cast<Setter>().FirstOrDefault(
                        o => o.Property == TextBlock.FontFamilyProperty);
                if (setter != null)
                    FontFamily = setter.Value.ToString();

                setter =
                    _paragraph.FontAndParagraphFormat.Style.Setters.Cast<Setter>().FirstOrDefault(
                        o => o.Property == TextBlock.TextAlignmentProperty);
                // The alignment is first mapped through Style_.SetHorizontalAlignment. Its string
                // form is then parsed as a TWordWork.WdParagraphAlignment name, so the two must
                // share member names.
                if (setter != null)
                    Alignment = ReportData.Style_.SetHorizontalAlignment((TextAlignment)setter.Value, true);
            }

            string str = _text;
            // Text containing '$' is passed through UpdateKeyFieldInWord before typing; other text
            // is typed as is.
            if (_text.Contains('$'))
            {
                str = UpdateKeyFieldInWord(_text);
            }
            
            _W.TypeText(str, Bold, Italic, Underline, FontSize,
                              Alignment != null
                                  ? Enum.Parse(typeof (TWordWork.WdParagraphAlignment), Alignment.ToString())
                                  : (object)null, FontFamily);
            
        }

        /// <summary>
        /// Types an editable paragraph by taking the plain text of its FlowDocument from start to
        /// end and formatting it with the paragraph's style. A paragraph with no document types
        /// nothing.
        /// </summary>
        private void PrintRTF(TWordWork _W, Paragraph _paragraph)
        {
            System.Windows.Documents.FlowDocument doc = _paragraph.Document;

            if (doc != null)
            {
                System.Windows.Documents.TextRange textRange = new System.Windows.Documents.TextRange(doc.ContentStart, doc.ContentEnd);
                TypeText(_W, _paragraph, textRange.Text);
            }
        }

        /// <summary>
        /// Report printing is always enabled.
        /// </summary>
        private void cCanPrint(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Обработчик события кнопки Печать нарушений
        /// </summary>
        private void cPrintError(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Выходим из checkbox, чтобы сработал коммит значения в ячейке
            CB_Empty.Focus();
            Cursor = System.Windows.Input.Cursors.Wait;

            // Each violation becomes one line of text, and each line becomes one paragraph in the
            // Word document.
            List<string> lstres = new List<string>();

            ReportData.Model model = GetCurrentModel();

            // Cells are listed when they have their own error, a child-report error, or a
            // non-empty IsExcess or IsIncrement value.
            foreach (Cell cell in model.Cells.Where(o => o.IsErrorChild || o.IsError
                                                         || !o.IsExcess.IsNullOrEmpty() || !o.IsIncrement.IsNullOrEmpty()
                                         )
                                 )
            {
                // Each line starts with the row description from GetCellName and the cell's value,
                // using "" when the value is null.
                string tmpStr = string.Format("строка - {0}, значение - {1}", GetCellName(model, cell), cell.Value ?? "");

                // For an error cell, the status is checked in order: a granted permission from
                // PwdResponses, then a pending request in PwdRequests, and otherwise a plain
                // restriction. The cell's Tooltip text is added in each case.
                if (cell.IsErrorChild)
                {
                    if (cell.IsError)
                    {
                        if (cell.IsResolve(Storage.Instance.PwdResponses))
                            tmpStr += string.Format(", в подотчетной(-ых) организации(-ях) имеются противоричивые данные, имеется разрешение на ввод противоричивых данных - {0}", cell.Tooltip);
                        else if (cell.IsRequest(Storage.Instance.PwdRequests))
                            tmpStr += string.Format(", в подотчетной(-ых) организации(-ях) имеются противоричивые данные, имеется запрос на ввод противоричивых данных - {0}", cell.Tooltip);
                        else
                            tmpStr += string.Format(", в подотчетной(-ых) организации(-ях) имеются противоричивые данные, имеется ограничение - {0}", cell.Tooltip);
                    }
                    else
                        tmpStr += ", в подотчетной(-ых) организации(-ях) имеются противоричивые данные";    
                }
                else
                {
                    if (cell.IsError)
                    {
                        if (cell.IsResolve(Storage.Instance.PwdResponses))
                            tmpStr += string.Format(", имеется разрешение на ввод противоричивых данных - {0}", cell.Tooltip);
                        else if (cell.IsRequest(Storage.Instance.PwdRequests))
                            tmpStr += string.Format(", имеется запрос на ввод противоричивых данных - {0}", cell.Tooltip);
                        else
                            tmpStr += string.Format(", имеется ограничение - {0}", cell.Tooltip);
                    }
                }

                // IsExcess and IsIncrement hold the previous period's value, which is added to the
                // text.
                if (!cell.IsExcess.IsNullOrEmpty())
                    tmpStr += string.Format("значение меньше, чем в предыдущем периоде (предыдущее - {0})", cell.IsExcess);
                
                if (!cell.IsIncrement.IsNullOrEmpty())
                    tmpStr += string.Format("существенное увеличение (предыдущее - {0})", cell.IsIncrement);

                lstres.Add(tmpStr);
            }

            // One shared line is added if any data cell within the printed columns is empty,
            // whatever the number of such cells.
            if (model.Cells.Any(o => o.IsData && String.IsNullOrEmpty(o.Value) && o.Column < model.Columns - Delta_Count_columns))
                lstres.Add("имеются незаполненные поля");

            // Each child report that is not loaded and has no PermissionOnEmptyCode adds its own
            // line naming the organization.
            foreach (Child item in ReportObj.Children.Where(o => !o.IsLoad && o.PermissionOnEmptyCode.IsNullOrEmpty()))
                lstres.Add(string.Format("отсутствует отчет организации {0}, необходимо получить разрешение на отсутствие данного отчета", item.Name));

            TWordWork W = TWordWork.GetWordWork();
            W.AddDocument("");

            // With no violations the document holds a single line saying there are no errors.
            if (lstres.Count == 0)
                W.TypeText("Ошибки отсутствуют");
            else
            {
                foreach (string item in lstres)
                {
                    W.TypeText(item);
                    W.PressEnter();
                }
            }
            W.Visible = true;

            MessageBox.Show(string.Format("Список нарушений сформирован и передан в Word.\r{0}", "Перейдите в Word"), "Печать нарушений",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Формирует проверочную строку Cell.IsError с описанием ячейки таблицы (название таблицы - строка - колонка)
        /// </summary>
        /// <param name="_model">Объект модели</param>
        /// <param name="_cell">Ячейка</param>
        /// <returns>Сроку с описанием ячейки таблицы (название таблицы - строка - колонка)</returns>
        private static string GetCellName(Model _model, Cell _cell)
        {
            string stRes = "";
            // The label column is the one just left of the row's first data cell. The row must
            // contain at least one data cell, because Min is taken over them.
            int col_digit = _model.Cells.Where(o => o.Row == _cell.Row && o.IsData).Min(o => o.Column) - 1;

            // If there is no cell at that column the result is "". Otherwise the label cell's
            // value is followed by the nearest cell further left, if any.
            Cell cell_tmp = _model.Cells.FirstOrDefault(o => o.Row == _cell.Row && o.Column == col_digit);
            if (cell_tmp != null)
            {
                stRes += string.Format("\"{0}", cell_tmp.Value);
                // Example: data cells start at column 3, column 2 holds "1.1" and column 1 holds
                // "Выручка". The result is "1.1 - Выручка" in quotes.
                Cell cell_tmp2 = _model.Cells.Where(o => o.Row == _cell.Row && o.Column < col_digit).OrderByDescending(o => o.Column).FirstOrDefault();
                if (cell_tmp2 != null)
                {
                    stRes += string.Format(" - {0}", cell_tmp2.Value);
                }
                stRes += "\"";
            }
          
            return stRes;
        }

        /// <summary>
        /// Обработчик события отображения кнопок Печать отчета
        /// </summary>
        private void cCanPrintError(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Violation printing is enabled only for a table model and is disabled when there is
            // no current model.
            Model model = GetCurrentModel();
            e.CanExecute = model != null && !model.IsWord;
        }

        #endregion

    }
}
