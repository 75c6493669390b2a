/*
 * Handles the report window's routed commands: saving, a password request for an erroneous cell,
 * copying from the previous period, importing from an Excel sheet, uploading to the outgoing
 * folder, and issuing an approval ticket. Most commands pair an Executed handler with a CanExecute
 * handler that checks ReportObj's IsValidFile and IsSuccess flags, and some CanExecute handlers
 * also hide or show toolbar buttons whenever WPF re-queries them. The focused cell, current model
 * and grid are found by walking the selected tab's layout: a DockPanel whose second child is a
 * ScrollViewer holding a Grid of Borders. Save writes XML and clears IsChange, and the upload,
 * request and ticket paths add records to Storage.Instance and then persist it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using MonitoringInput.Dialogs;
using MonitoringInput.OrgStructure;
using MonitoringInput.Outgoing;
using ReportData;
using System.Windows.Input;
using Wintellect.PowerCollections;
using MonitoringInput.Distribute;
using LocalStorage;
using Converter.Data;
using Converter.ExcelConvert;
using MonitoringInput.ExternalData;
using System.Xml.Linq;
using Converter;
using Border = System.Windows.Controls.Border;
using Cell = ReportData.Cell;
using Interval = Converter.ExcelConvert.Interval;
using Model = ReportData.Model;

namespace MonitoringInput
{
	public partial class ReportWindow : Window
	{
		/// <summary>
		/// Walks every Border in the current tab's grid. A Border holds either a TextBox or a
		/// StackPanel, and from the StackPanel the first TextBox child is taken. The cell bound to
		/// a focused TextBox is returned. The loop does not stop on a match. It returns null when
		/// there is no selected tab, the content is not a DockPanel, or no TextBox has focus.
		/// </summary>
		Cell GetCurCell(bool _updateSource = false)
		{
			Cell result = null;
			if (Tab != null && Tab.SelectedItem != null)
			{
				TabItem item = (TabItem)Tab.SelectedItem;
				if (item.Content is DockPanel)
				{
					DockPanel dockPanel = (DockPanel)item.Content;
					ScrollViewer scrollViewer = (ScrollViewer)dockPanel.Children[1];
					Grid grid = (Grid)scrollViewer.Content;
					var borders = grid.Children.Cast<UIElement>().ToArray();
					for (int i = 0; i < borders.Length; i++)
					{
						Border border = (Border)borders[i];
						UIElement child = border.Child;
						TextBox textbox = child as TextBox;
						if (textbox == null)
						{
							StackPanel sp = child as StackPanel;
							if (sp != null)
							{
								// A StackPanel with only one child is skipped, so a TextBox alone
								// inside a StackPanel is never matched.
								if (sp.Children.Count > 1)
								{
									foreach (UIElement childNode in sp.Children)
									{
										textbox = childNode as TextBox;
										if (textbox != null) break;
									}
								}
							}
						}
						if (textbox != null)
						{
							if (textbox.IsFocused)
								result = GetCurCell(textbox, _updateSource);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The cell is the DataItem of the TextBox's Text binding. With _updateSource the text
		/// still in the box is first pushed into the cell, so a value typed but not yet committed
		/// is included.
		/// </summary>
		Cell GetCurCell(TextBox _textBox, bool _updateSource = false)
		{
			BindingExpression binding = _textBox.GetBindingExpression(TextBox.TextProperty);
			if (_updateSource)
				binding.UpdateSource();
			return (Cell)binding.DataItem;
		}

		/// <summary>
		/// Unlike GetCurrentGrid, this also accepts a tab whose content is a ScrollViewer directly.
		/// The grid's Tag is an index into Cur_ReportObj.ReportObj.Models, so a Tag of 2 selects
		/// the third model.
		/// </summary>
		Model GetCurrentModel()
		{
			if (Tab != null && Tab.Items.Count > 0 && Tab.SelectedItem != null)
			{
				TabItem item = (TabItem)Tab.SelectedItem;
				DockPanel dockPanel = item.Content as DockPanel;
				ScrollViewer scrollViewer = null;
				if (dockPanel != null)
					scrollViewer = (ScrollViewer)dockPanel.Children[1];
				else
					scrollViewer = item.Content as ScrollViewer;
				if (scrollViewer != null)
				{
					Grid grid = (Grid)scrollViewer.Content;
					return Cur_ReportObj.ReportObj.Models[Utils.Extensions.ToInt(grid.Tag)];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns a grid only for the DockPanel layout; a tab whose content is a bare ScrollViewer
		/// yields null here.
		/// </summary>
		Grid GetCurrentGrid()
		{
			if (Tab != null && Tab.SelectedItem != null)
			{
				TabItem item = (TabItem)Tab.SelectedItem;
                if (item.Content is DockPanel)
                {
                    DockPanel dockPanel = (DockPanel)item.Content;
                    ScrollViewer scrollViewer = (ScrollViewer)dockPanel.Children[1];
                    return (Grid)scrollViewer.Content;
                }
            }
			return null;
		}

		/// <summary>
		/// When _clear_uploadDate is set and the report has an upload date, the date is reset to
		/// MinValue and a new GUID is issued. An edited, previously uploaded report is therefore
		/// saved under a new identity. Only a Yes from SaveToXml updates Old_Period, clears
		/// IsChange and enables CB_Empty. SaveToXml receives the period from the last successful
		/// save, because Old_Period is updated only afterwards.
		/// </summary>
		MessageBoxResult Save(bool _visible_ok = true, bool _clear_uploadDate = true)
		{
			if (_clear_uploadDate)
			{
				if (ReportObj.Models_UploadDate != DateTime.MinValue)
				{
					ReportObj.Models_UploadDate = DateTime.MinValue;
					ReportObj.Models_GUID = Guid.NewGuid();
				}
			}
			MessageBoxResult result = ReportObj.SaveToXml(Old_Period, GetOrgMembers(), _visible_ok, GetTree(ReportObj.SendingData_Sender_Id));
			if (result == MessageBoxResult.Yes)
			{
				Old_Period = ReportObj.GetPeriod();
				IsChange = false;
				CB_Empty.IsEnabled = true;
			}
			return result;
		}

		/// <summary>
		/// Looks the member up by the lowercase string form of the GUID and returns its tree as XML
		/// text, or an empty string when no member matches.
		/// </summary>
		string GetTree(Guid _code)
		{
			Member member = Member.GetMemberById(_code.ToString().ToLower());
			if (member != null)
			{
				XElement e = member.ToXElement(true);
				return e.ToString();
			}
			else return "";
		}

		private void cSave(object sender, ExecutedRoutedEventArgs e)
		{
			Save();
		}

		private void cCanSave(object sender, CanExecuteRoutedEventArgs e)
		{
			// Saving needs unsaved changes on a valid file that is not marked as successful.
			e.CanExecute = IsChange && ReportObj.IsValidFile && !ReportObj.IsSuccess;
		}

		private void cSend(object sender, ExecutedRoutedEventArgs e)
		{
			// Passing true commits the focused TextBox's text to its cell, so the request captures
			// the value as it is shown.
			Cell cell = GetCurCell(true);
			if (cell != null)
				createRequest(cell);
			else
				MessageBox.Show("Не удалось определить выбранную ячейку!", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}

		/// <summary>
		/// Builds a password request from the current user to the upper-level organization,
		/// carrying the report identity, the cell's row, column and value, and the report interval.
		/// Interval pairs map First to the day and Second to the month. A Delta of 0 sets
		/// IsDayUsed, a positive Delta sets IsDeltaUsed, and a negative Delta sets neither.
		/// </summary>
		private void createRequest(Cell currentCell)
		{
			PwdRequest request = new PwdRequest()
			{
				CreationDate = DateTime.Now,
				Id = Guid.NewGuid(),
				CodeFrom = CurrentUser.Instance.Code,
				NameFrom = CurrentUser.Instance.OrganizationName,
				IdFrom = CurrentUser.Instance.IdOrganization,
				NameTo = UpLevelUser.Instance.OrganizationName,
				IdTo = UpLevelUser.Instance.IdOrganization,
				CodeTo = UpLevelUser.Instance.Code,
				IdTemplate = ReportObj.Models_GUID_Template,
				CodeTemplate = ReportObj.Models_Code,
				IdReport = ReportObj.Models_GUID,
				ReportName = ReportObj.Models_Name,
				Year = int.Parse(ReportObj.Properties_Year),
				Cell = new Converter.ExcelConvert.Cell()
				{
					Row = currentCell.Row,
					Col = currentCell.Column,
					Value = currentCell.Value
				},
				Interval = new Interval()
				{
					Start = new Converter.ExcelConvert.Start() { Day = ReportObj.Interval.Start.First, Month = ReportObj.Interval.Start.Second },
					End = new End() { Day = ReportObj.Interval.End.First, Month = ReportObj.Interval.End.Second },
					Key = ReportObj.Interval.Key.ToString(),
					Name = ReportObj.Interval.Name,
					Present = new Present() { Delta = ReportObj.Interval.Delta, Day = ReportObj.Interval.Present.First, IsDayUsed = ReportObj.Interval.Delta == 0, IsDeltaUsed = ReportObj.Interval.Delta > 0, Month = ReportObj.Interval.Present.Second },
					PrevKey = ReportObj.Interval.PrevKey.ToString()
				}
			};

			RequestWindow win = new RequestWindow();
			win.ViewModel = new RequestViewModel(win, request);
			win.Owner = this;
			win.ShowDialog();

			// The dialog has three outcomes. Cancel does nothing. File mode writes the request for
			// delivery by mail. Otherwise a code received by phone is stored at once as the
			// response.
			if (win.ViewModel.DialogResult == MessageBoxResult.Cancel)
				return;
			else if (win.ViewModel.IsUseFile)
			{
				// fullFileName joins the same folder with request.FileName and is used only for
				// the message and its file link.
				var fileName = request.FileName;
				string fullFileName = Path.Combine(ConfigHelper.OutgoingUpLevelFolder, fileName);
				request.SaveToFile(ConfigHelper.OutgoingUpLevelFolder);
				Storage.Instance.PwdRequests.Send.Add(request);
				Storage.Instance.Save();
				MessageBoxWindow.Show(this,
					string.Format("Сформирован файл\r\n\"{0}\".\r\n\r\nДанный файл нужно отправить по почте в организацию \"{1}\" для завершения операции.", fullFileName, request.NameTo),
					"MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, fullFileName);
			}
			else
			{
				// The phone answer becomes a response built from the request, and the request and
				// response are persisted together by one Storage.Save.
				PwdResponse response = PwdResponse.CreateFromRequest(request);
				response.Kod = win.ViewModel.Kod;
				response.Description = "Ответ по телефону";
				response.Author = request.NameTo;

				Storage.Instance.PwdRequests.Send.Add(request);
				Storage.Instance.PwdResponses.Receive.Add(response);
				Storage.Instance.Save();

				MessageBoxWindow.Show(this, "Ответ принят успешно", "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		private void cCanSend(object sender, CanExecuteRoutedEventArgs e)
		{
			Cell cell = GetCurCell();
			// Sending requires a focused cell flagged IsError on a valid, not yet successful
			// report.
			e.CanExecute = cell != null && ReportObj.IsValidFile && !ReportObj.IsSuccess && cell.IsError;
			// The button is shown only when this window's report has the same GUID as
			// Cur_ReportObj and IsUserReport is Visible.
			B_Send.Visibility = ReportObj.Models_GUID == Cur_ReportObj.ReportObj.Models_GUID && IsUserReport == Visibility.Visible
				? Visibility.Visible
				: Visibility.Collapsed;
		}

		private void cExit(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		private void cCanExit(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void cPastePrevPeriod(object sender, ExecutedRoutedEventArgs e)
		{
			if (MessageBox.Show("Вы уверены, что хотите копировать данные из предыдущего отчетного периода?\r\nВсе введенные данные будут сброшены.", "Подтверждение копирования", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				// Values are taken from the previous report's sheet with the same SheetName. Only
				// non-empty values from editable cells are copied, each to the cell at the same
				// row and column. Read-only targets and cells marked IsPrevPeriod are skipped, and
				// cells with no counterpart keep their values.
				Model cur_model = GetCurrentModel();
				Model prev_model = PrevReportObj.Models.FirstOrDefault(o => o.SheetName == cur_model.SheetName);
				if (prev_model != null)
				{
					foreach (Cell cell in prev_model.Cells.Where(o => !o.IsReadonly && !string.IsNullOrEmpty(o.Value)))
					{
						Cell target = cur_model.Cells.FirstOrDefault(o => !o.IsReadonly && o.Row == cell.Row && o.Column == cell.Column && !o.IsPrevPeriod);
						if (target != null)
							target.Value = cell.Value;
					}
				}
				// This message is shown even when the previous report has no matching sheet.
				MessageBox.Show("Копирование выполнено", "Копирование из предыдущего отчетного периода", MessageBoxButton.OK, MessageBoxImage.Information);
				ClearNotValueBrush();
			}
		}

		private void cCanPastePrevPeriod(object sender, CanExecuteRoutedEventArgs e)
		{
			// Copying needs a known previous-period file name.
			e.CanExecute = !string.IsNullOrEmpty(PrevPeriodFileName)
				&& ReportObj.IsValidFile
				&& !ReportObj.IsSuccess;
			// With child reports the button is hidden, and nothing here shows it again.
			if (ReportObj.Children.Count > 0)
				B_PastePrevPeriod.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Imports from Excel through COM interop. The chosen workbook is opened read-only and the
		/// worksheet named like the model's sheet is used. The sheet is aligned to the model by an
		/// anchor: the first model cell whose value starts with "1." is matched to the first Excel
		/// cell starting with "1.".
		/// </summary>
		private void cPasteFromXls(object sender, ExecutedRoutedEventArgs e)
		{
			if (MessageBox.Show("Вы уверены, что хотите загрузить данные из xls файла? Введенные данные могут быть сброшены", "Подтверждение загрузки", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				Model model = GetCurrentModel();
				Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
				dlg.Multiselect = false;
				dlg.Filter = "Excel Worksheets|*.xls;*.xlsx";
				if (dlg.ShowDialog() == true)
				{
					Microsoft.Office.Interop.Excel.Application app = new Microsoft.Office.Interop.Excel.ApplicationClass();
					Microsoft.Office.Interop.Excel.Workbook book = app.Workbooks.Open(dlg.FileName, false, true);
					if (book.Worksheets != null && book.Worksheets.Count > 0)
					{
						Microsoft.Office.Interop.Excel.Worksheet ws =
							book.Worksheets.Cast<Microsoft.Office.Interop.Excel.Worksheet>().
							FirstOrDefault(o => o.Name == model.SheetName);
						if (ws != null)
						{
							Cell firstCell = model.Cells.FirstOrDefault(o => o.Value != null && o.Value.StartsWith("1."));
							Pair<int, int> curCell = new Pair<int, int>();
							// Excel rows and columns are 1-based, so a curCell.First of 0 means no
							// anchor was found. The scan covers rows 1 to 99 and columns 1 to 10,
							// stops at the first row with a match, and takes the leftmost match in
							// that row.
							for (int i = 1; i < 100; i++)
							{
								Microsoft.Office.Interop.Excel.Range rows = (Microsoft.Office.Interop.Excel.Range)ws.Rows[i];
								if (rows != null)
								{
									for (int j = 1; j <= 10; j++)
									{
										Microsoft.Office.Interop.Excel.Range cell = (Microsoft.Office.Interop.Excel.Range)rows.Cells[j];
										if (cell != null && cell.Value != null && cell.Value.ToString().StartsWith("1."))
										{
											curCell = new Pair<int, int>(i, j);
											break;
										}
									}
								}
								if (curCell.First != 0)
									break;
							}
							if (curCell.First != 0 && firstCell != null)
							{
								// The anchor offset shifts every data cell. For example, a model
								// anchor at row 5, column 2 and an Excel anchor at row 8, column 3
								// give an offset of (3, 1), so the model cell (10, 4) is read from
								// Excel cell (13, 5).
								int delta_row = curCell.First - firstCell.Row;
								int delta_col = curCell.Second - firstCell.Column;

								foreach (Cell cell in model.Cells.Where(o => o.IsData))
								{
									Microsoft.Office.Interop.Excel.Range rows = (Microsoft.Office.Interop.Excel.Range)ws.Rows[cell.Row + delta_row];
									if (rows != null)
									{
										Microsoft.Office.Interop.Excel.Range maincell = (Microsoft.Office.Interop.Excel.Range)rows.Cells[cell.Column + delta_col];
										if (maincell != null && maincell.Value != null && !string.IsNullOrEmpty(maincell.Value.ToString()))
										{
											string value = maincell.Value.ToString();
											// All spaces are stripped, so "1 234 567" becomes
											// "1234567".
											while (value.Contains(" "))
												value = value.Replace(" ", "");

											// An empty Excel cell leaves the model cell unchanged.
											cell.Value = value;
										}
									}
								}
								MessageBox.Show("Данные загружены", "Загрузка из xls", MessageBoxButton.OK, MessageBoxImage.Information);
							}
							else
								MessageBox.Show("Не удалось загрузить данные!", "Ошибка при загрузке из xls", MessageBoxButton.OK, MessageBoxImage.Error);
						}
					}

					// These steps run whether or not a matching sheet was found: the workbook is
					// closed without saving and Excel is quit.
					app.Calculation = Microsoft.Office.Interop.Excel.XlCalculation.xlCalculationManual;
					app.CalculateBeforeSave = false;
					book.PrecisionAsDisplayed = false;
					book.Close(false);
					app.Workbooks.Close();
					app.Quit();
				}

				// The brush is cleared even when the file dialog was cancelled.
				ClearNotValueBrush();
			}
		}

		private void cCanPasteFromXls(object sender, CanExecuteRoutedEventArgs e)
		{
			Model model = GetCurrentModel();
			// Import is disabled when no model is found or the model is a Word model.
			e.CanExecute = model != null && !model.IsWord && ReportObj.IsValidFile && !ReportObj.IsSuccess;
			if (ReportObj.Children.Count > 0)
				B_PasteFromXls.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Uploads the report. With unsaved changes, the user must agree to save, or the upload
		/// stops. After saving and recalculating, the same completeness test used by
		/// cCanUpLoadReport is run again. The method then stamps the upload date, asks before
		/// replacing an existing outgoing file, lets the user update organization contacts, saves,
		/// copies the file and registers it in storage.
		/// </summary>
		private void cUpLoadReport(object sender, ExecutedRoutedEventArgs e)
		{
			ReportObj.ClearFocus();

			if (IsChange)
			{
				if (MessageBox.Show("Имеются несохраненные изменения! Перед отправкой неодходимо сохранить данные!\r\nСохранить данные?", "Отправка отчета", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
				{
					// Save(false) suppresses the OK message and clears any earlier upload date,
					// because the content has changed.
					Save(false);

					Calculation();

					// The upload stops if Constraints is set or a required data cell (not
					// IsCanEmpty) is empty. The last Delta_Count_columns columns are exempt: with
					// Columns 10 and Delta_Count_columns 2, only columns below 8 are checked.
					if (!ReportObj.IsValidFile || ReportObj.IsSuccess || Constraints ||
				!ReportObj.Models.Where(o => !o.IsWord).All(model =>
						!model.Cells.Any(o => o.IsData && 
                                              string.IsNullOrEmpty(o.Value) && 
                                              !o.IsCanEmpty && 
                                              o.Column < model.Columns - Delta_Count_columns)))
					return;
				}
				else return;
			}
			string fileName = Path.Combine(ConfigHelper.ReportFolder, ReportObj.GetFileName());
			ReportObj.Models_UploadDate = DateTime.Now;
			string reportFileName = ReportObj.GetFileName();
			string shortFileName = Path.Combine(ConfigHelper.OutgoingUpLevelFolder, reportFileName);
			string copyFileName = Path.Combine(ConfigHelper.ReportFolder, reportFileName);
			// When no outgoing file exists, overWrite stays false, which is enough for File.Copy.
			// It becomes true only after the user agrees to replace the file.
			bool overWrite = false;
			if (File.Exists(shortFileName))
			{
				overWrite = MessageBox.Show(string.Format("Файл {0} уже существует в папке Исходящие. Обновить существующий файл?", reportFileName), "Отправка отчета", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
				if (!overWrite)
					return;
			}
			// Defaults are filled in before the contacts dialog opens, so the user edits prepared
			// values.
			OrgStructureViewModel.TryFillDefaultValues();
			MessageBox.Show("В окне, которое будет открыто далее, актуализируйте информацию о контактах организации", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);
			OrgStructureWindow win = new OrgStructureWindow();
			win.Owner = this;
			win.ViewModel = new OrgStructureViewModel(win);
			win.ShowDialog();
			// Save(false, false) keeps the upload date just set and the current GUID, so the file
			// written here carries the upload stamp.
			Save(false, false);
			// The file is copied into the outgoing folder and the working copy is removed.
			// fileName was built before the upload date was set, so it names the unsent working
			// copy; the sent copy (copyFileName, with the upload stamp) stays in ReportFolder,
			// where the previous-period and journal searches find it.
			File.Copy(copyFileName, shortFileName, overWrite);
			File.Delete(fileName);
			// The storage record is parsed from the outgoing copy and stamped with the current
			// time as its CreationDate.
			Converter.Data.Report report = GetReportInfo(shortFileName);
			Storage.Instance.Reports.Send.Add(report);
			Storage.Instance.Save();
			MessageBoxWindow.Show(this, string.Format("Файл отчета {0} помещен в папку Исходящие.", reportFileName), "Отправка отчета", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, shortFileName);
		}

		Converter.Data.Report GetReportInfo(string _fullFileName)
		{
			Converter.Data.Report report = Converter.Data.Report.ParseFromFile(_fullFileName);
			report.CreationDate = DateTime.Now;
			return report;
		}

		private void cCanUpLoadReport(object sender, CanExecuteRoutedEventArgs e)
		{
			// Beyond the checks repeated in cUpLoadReport, every child report must be loaded or
			// carry a PermissionOnEmptyCode. A report with no children passes this part.
			e.CanExecute = ReportObj.IsValidFile && !ReportObj.IsSuccess
				&& !Constraints
				&& ReportObj.Models.Where(o => !o.IsWord).All(model =>
					!model.Cells.Any(o => o.IsData && 
                                          string.IsNullOrEmpty(o.Value) && 
                                          !o.IsCanEmpty &&
                                          o.Column < model.Columns - Delta_Count_columns))
				&& (ReportObj.Children.Count == 0 || ReportObj.Children.All(o => o.IsLoad || !Utils.Extensions.IsNullOrEmpty(o.PermissionOnEmptyCode)));
		}

		/// <summary>
		/// Builds a NotifySuccess ticket from the running user back to the report's sender, using
		/// the sender details parsed from the saved report file. The ticket is written to the
		/// upload folder of the distribution member whose id matches SendingData_Sender_Id,
		/// ignoring case. If no such member exists, an error is shown and nothing is written.
		/// </summary>
		private void cAssertReport(object sender, ExecutedRoutedEventArgs e)
		{
			string fileName = Path.Combine(ConfigHelper.ReportFolder, ReportObj.GetFileName());
			Converter.Data.Report report = GetReportInfo(fileName);
			Ticket tiket = new Ticket()
			{
				Id = Guid.NewGuid(),
				NameFrom = RunUser.OrganizationName,
				IdFrom = RunUser.IdOrganization,
				CodeFrom = RunUser.Code,
				IdTo = report.IdFrom,
				NameTo = report.NameFrom,
				CodeTo = report.CodeFrom,
				TicketType = TicketTypeEnum.NotifySuccess,
				CreationDate = DateTime.Now,
				SourceData = report
			};
			var distributeMember = ConfigHelper.DistributeMembers.FirstOrDefault(o => o.Id.ToLower() == ReportObj.SendingData_Sender_Id.ToString().ToLower());
			if (distributeMember == null)
			{
				MessageBox.Show("Не найден участник распределения", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			string folderName = distributeMember.UploadFolder.FullName;
			string fullFileName = Path.Combine(folderName, tiket.FileName);
			// If the user declines to replace an existing ticket file, that file is kept and
			// nothing is added to storage.
			if (File.Exists(fullFileName))
			{
				if (MessageBox.Show(string.Format("Файл {0} уже существует!\rОбновить существующий файл?", fullFileName), "Сохранение файла", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					tiket.SaveToFile(folderName);
				else
					return;
			}
			tiket.SaveToFile(folderName);
			Storage.Instance.Tickets.Send.Add(tiket);
			Storage.Instance.Save();

			MessageBox.Show(string.Format("Сообщение об утверждении отчета сформировано.\r{0}", ""), "Проверка отчета", MessageBoxButton.OK, MessageBoxImage.Information);
		}

		private void cCanAssertReport(object sender, CanExecuteRoutedEventArgs e)
		{
			// Approval is available only when a running user exists and that user's organization
			// is the report's receiver.
			e.CanExecute = RunUser != null && RunUser.IdOrganization == ReportObj.SendingData_Receiver_Id;
		}
	}
}
