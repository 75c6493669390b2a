/*
 * Shows a ModelObj in a WPF window with one tab per entry in ModelObj.Models. Each tab is either a
 * word-style list of paragraphs and tables or a spreadsheet-style grid of cells. Clicks select
 * paragraphs or rectangular cell ranges, and a selected item is one whose ColorBorder is blue. The
 * command handlers find their targets by comparing each ColorBorder's string with blue, then
 * recolor them and change their edit, formula or verification settings. BindData builds the
 * visuals once and subscribes d_PropertyChanged so that content edits set IsChange. Window_Closing
 * and Save then write the object back through SaveToXml, keyed by the name and revision it was
 * last loaded or saved under.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Wintellect.PowerCollections;
using ReportData;
using Utils;
using System.IO.Packaging;

namespace MonitoringInput
{
	/// <summary>
	/// Логика взаимодействия для Model.xaml
	/// </summary>
	public partial class ModelWindow : Window
	{
        #region Поля
		/// <summary>
		/// The object being edited. Tab positions, grid Tags and cell border Tags all index into
		/// ModelObj.Models by position.
		/// </summary>
		ModelObj ModelObj;
		/// <summary>
		/// Name at load or at the last successful save. Save passes it with Old_Revision to
		/// SaveToXml and updates both only when the save returns Yes.
		/// </summary>
		string Old_Name;
		string Old_Revision;
		/// <summary>
		/// Dirty flag. d_PropertyChanged sets it for content properties, a successful Save clears
		/// it, and Window_Closing checks it.
		/// </summary>
		bool IsChange;
		/// <summary>
		/// Maps each grid-sheet cell to the Border drawn for it, so the verification commands can
		/// swap the border's child. Paragraphs are never added. Dictionary.Add throws if the same
		/// Cell object appears twice.
		/// </summary>
		Dictionary<Cell, Border> AllBorders = new Dictionary<Cell, Border>();
		/// <summary>
		/// Anchor of a pending range selection as (row, column). The value (-1, -1) means the next
		/// cell click starts a new selection rather than closing a range.
		/// </summary>
		Pair<int, int> selected_cell = new Pair<int, int>(-1, -1);
        #endregion

        #region Конструктор(ы)
        /// <summary>
        /// Keeps the name and revision as loaded before the two-way bindings in BindData can change
        /// them. Setting Topmost on and then off brings the window to the front without keeping it
        /// pinned above other windows.
        /// </summary>
        public ModelWindow(ModelObj _modelObj)
        {
            ModelObj = _modelObj;
            Old_Name = ModelObj.Models_Name;
            Old_Revision = ModelObj.Models_Revision;
            InitializeComponent();
            Topmost = true;
            Topmost = false;
            BindData();
        }
        #endregion

        #region Прочее поведение
        /// <summary>
        /// Builds one tab per model in order, so Tab.SelectedIndex in the command handlers equals
        /// the index into ModelObj.Models. AllBorders is cleared first so that only the borders
        /// built here are in the map.
        /// </summary>
        private void BindData()
		{
            AllBorders.Clear();

			FullName.Text = ModelObj.Models_FullName;

            // Two-way bindings write Rev and Name edits straight into ModelObj. Models_Revision
            // and Models_Name are among the property names d_PropertyChanged counts as changes.
            System.Windows.Data.Binding b = new System.Windows.Data.Binding("Models_Revision") { Source = ModelObj, Mode = System.Windows.Data.BindingMode.TwoWay };
			Rev.SetBinding(TextBox.TextProperty, b);
            b = new System.Windows.Data.Binding("Models_Name") { Source = ModelObj, Mode = System.Windows.Data.BindingMode.TwoWay };
            Name.SetBinding(TextBox.TextProperty, b);

			Org.Text = ModelObj.SendingData_Sender_Name;

			for (int i = 0; i < ModelObj.Models.Count; i++)
			{
				ReportData.Model model = ModelObj.Models[i];
				// The sheet index in Tag is what GetParagraph reads from a paragraph border's
				// parent grid.
				Grid grid = new Grid(){Tag = i};

				// Word-style sheet: a single column with one auto-height row per ParagraphOrTable,
				// filled top to bottom in list order.
				if (model.IsWord)
				{
                    ColumnDefinition column_0 = new ColumnDefinition();
                    grid.ColumnDefinitions.Add(column_0);

					for (int row_w = 0; row_w < model.ParagraphOrTables.Count; row_w++)
					{
						RowDefinition row = new RowDefinition();
						row.Height = new GridLength(1d, GridUnitType.Auto);
						grid.RowDefinitions.Add(row);
					}

					int row_w_ = 0;
					foreach (ParagraphOrTable pOrT in model.ParagraphOrTables)
					{
                        // The outer border keeps a null Tag when it wraps a table, so clicks on it
                        // are ignored. Only paragraph borders get a "W<number>" Tag.
                        Border border = new Border()
                        {
                            BorderThickness = new Thickness(1d),
                            BorderBrush = new SolidColorBrush(Colors.Black),
                            Margin = new Thickness(1d)
                        };
                        border.MouseLeftButtonDown += new MouseButtonEventHandler(border_MouseLeftButtonDown);
						if (pOrT.Paragraph != null)
						{
							TextBlock tb = new TextBlock(){Tag = i};
							tb.Text = pOrT.Paragraph.Text;
                            tb.Style = pOrT.Paragraph.FontAndParagraphFormat.Style;
                            tb.TextWrapping = TextWrapping.Wrap;
							border.Child = tb;
							// The "W" prefix lets border_MouseLeftButtonDown recognise a
							// paragraph, and the full string is the key GetParagraph passes to
							// model.GetParagraph.
							border.Tag = String.Format("W{0}", pOrT.Paragraph.Number);

							// One-way binding from ColorBorder is how selection and edit state
							// appear. Setting the model object's ColorBorder recolors this border.
							Binding binding = new Binding("ColorBorder") { Source = pOrT.Paragraph, Mode = BindingMode.OneWay };
							border.SetBinding(Border.BorderBrushProperty, binding);

                            pOrT.Paragraph.PropertyChanged += new PropertyChangedEventHandler(d_PropertyChanged);
						}
						else
						{
							// A table becomes a nested one-column grid with one row per paragraph.
							// The nested grid also carries Tag i because its paragraph borders
							// have it, not the sheet grid, as their parent.
							Grid grid_2 = new Grid(){Tag = i};

                            column_0 = new ColumnDefinition();
                            grid_2.ColumnDefinitions.Add(column_0);

							for (int row_2 = 0; row_2 < pOrT.Paragraphs.Count; row_2++)
							{
								RowDefinition row = new RowDefinition();
								grid_2.RowDefinitions.Add(row);
							}

							int row_w_2 = 0;
							foreach (Paragraph p in pOrT.Paragraphs)
							{
                                Border border_ = new Border()
                                {
                                    BorderThickness = new Thickness(1d),
                                    BorderBrush = new SolidColorBrush(Colors.Black),
                                    Margin = new Thickness(1d)
                                };
                                border_.MouseLeftButtonDown += new MouseButtonEventHandler(border_MouseLeftButtonDown);

                                TextBlock tb = new TextBlock() { Tag = i };
                                tb.Text = p.Text;
                                tb.Style = p.FontAndParagraphFormat.Style;

                                border_.Child = tb;
                                border_.Tag = String.Format("W{0}", p.Number);

                                Binding binding = new Binding("ColorBorder") { Source = p, Mode = BindingMode.OneWay };
                                border_.SetBinding(Border.BorderBrushProperty, binding);

                                Grid.SetRow(border_, row_w_2);
                                Grid.SetColumn(border_, 0);
                                grid_2.Children.Add(border_);

                                p.PropertyChanged += new PropertyChangedEventHandler(d_PropertyChanged);

                                row_w_2++;
							}

							border.Child = grid_2;
						}

                        Grid.SetRow(border, row_w_);
                        Grid.SetColumn(border, 0);
						grid.Children.Add(border);

						row_w_++;
					}
				}
				else
				{
					// Grid sheet: Rows × Columns definitions with rows at least 30 units tall.
					// Each cell is then placed at its own Row and Column.
					for (int row = 0; row < model.Rows; row++)
					{
						RowDefinition row_def = new RowDefinition();
						row_def.MinHeight = 30d;
						grid.RowDefinitions.Add(row_def);
					}
					for (int column = 0; column < model.Columns; column++)
					{
						ColumnDefinition col_def = new ColumnDefinition();
						grid.ColumnDefinitions.Add(col_def);
					}

					foreach (Cell cell in model.Cells)
					{
						// An integer Tag, unlike the "W" strings of paragraphs, sends clicks to
						// the cell-range branch and names the sheet index there.
						Border border = new Border()
						{
							BorderThickness = new Thickness(1d),
							Tag = i
						};
                        border.MouseLeftButtonDown += new MouseButtonEventHandler(border_MouseLeftButtonDown);

						Binding binding = new Binding("ColorBorder") { Source = cell, Mode = BindingMode.OneWay };
						border.SetBinding(Border.BorderBrushProperty, binding);

						if(cell.Style != null)
						{
							// Background is bound only for styled cells, so unstyled cells keep
							// the border's default background.
							binding = new Binding("Background") { Source = cell, Mode = BindingMode.OneWay };
							border.SetBinding(Border.BackgroundProperty, binding);
						}

						TextBlock tb = new TextBlock(){Tag = i};
						if(cell.Style != null)
							tb.Style = cell.Style.Style;
						
						// With several values, each becomes a Span whose style is based on the
						// cell's style plus that value's font overrides. A single value styles the
						// whole TextBlock instead. A cell with no values keeps an empty TextBlock
						// with just the cell style.
						if (cell.Values.Count > 1)
						{
							foreach (Cell_Value v in cell.Values)
							{
								System.Windows.Style style = cell.Style != null ? new System.Windows.Style(cell.Style.Style.TargetType, cell.Style.Style) : new System.Windows.Style();
								UpdateStyle(style, v);
								System.Windows.Documents.Span sp = new System.Windows.Documents.Span();
								sp.Inlines.Add(v.Value);
								sp.Style = style;
								tb.Inlines.Add(sp);
							}
						}
						else if (cell.Values.Count == 1)
						{
							System.Windows.Style style = cell.Style != null ? new System.Windows.Style(cell.Style.Style.TargetType, cell.Style.Style) : new System.Windows.Style();
							UpdateStyle(style, cell.Values[0]);
							tb.Style = style;
							tb.Text = cell.Values[0].Value;	
						}
						// Cells already carrying a check get a 16×16 icon beside the text. The
						// tooltip lists the excess check, the increment check, or both on two
						// lines. cSetVerification and RemoveStackPanel rely on this layout: icon
						// at index 0, text at index 1.
						if (cell.Excess || cell.Increment)
						{
							Image img = new Image()
							{
								Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("images/Help32.png", UriKind.Relative)),
								Width = 16d,
								Height = 16d,
								ToolTip = cell.Excess 
										? String.Format("Проверка на превышение{0}", cell.Increment ? "\r\nПроверка на существенное увеличение" : "")
										: "Проверка на существенное увеличение"
							};

							StackPanel sp = new StackPanel();
							sp.Orientation = Orientation.Horizontal;
							border.Child = sp;

							sp.Children.Add(img);	
							sp.Children.Add(tb);
						}
						else 
							border.Child = tb;

						// The border's Grid row and column come from cell.Row and cell.Column. The
						// click handler reads them back to find the cell, and RowSpan and
						// ColumnSpan let merged cells cover several grid slots.
						AllBorders.Add(cell, border);
						Grid.SetRow(border, cell.Row);
						Grid.SetColumn(border, cell.Column);
						Grid.SetRowSpan(border, cell.RowSpan);
						Grid.SetColumnSpan(border, cell.ColumnSpan);
						grid.Children.Add(border);

						cell.PropertyChanged += new PropertyChangedEventHandler(d_PropertyChanged);
					}
				}
				ScrollViewer sv = new ScrollViewer(){Content = grid, Focusable = false};
				TabItem item = new TabItem() { Header = model.SheetName, Content = sv };
				Tab.Items.Add(item);
			}

			// The same handler is attached to every paragraph, cell and the ModelObj itself, so
			// any of them can mark the window dirty.
			ModelObj.PropertyChanged += new PropertyChangedEventHandler(d_PropertyChanged);
		}

		/// <summary>
		/// Paragraph borders switch into edit mode. Cell borders use a two-click range selection:
		/// the first click clears the old selection and sets an anchor, and the second click paints
		/// the rectangle and clears the anchor.
		/// </summary>
		private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Border border = (Border)sender;
			if (border.Tag == null)
				return;
			if (border.Tag.ToString().StartsWith("W"))
			{
				Paragraph p = GetParagraph(border);
				if (p != null)
				{
					// Replaces the text block with a TextBox bound with
					// UpdateSourceTrigger.PropertyChanged, so every keystroke writes p.Text.
					// Focusing the box means tb_LostKeyboardFocus will later restore the read-only
					// view.
					TextBox tb = new TextBox();
					tb.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(tb_LostKeyboardFocus);
                    Binding binding = new Binding("Text") { Source = p, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
					tb.SetBinding(TextBox.TextProperty, binding);
					border.Child = tb;
					p.ColorBorder = new SolidColorBrush(Colors.Blue);
					Keyboard.Focus(tb);
				}
			}
			else
			{
				ReportData.Model model = ModelObj.Models[border.Tag.ToInt()];

				// Second click. Every grid position in the rectangle between the anchor and this
				// cell is checked. Example: anchor (2,5) and click (4,3) gives rows 2–4 and
				// columns 3–5, which is 9 positions. Positions inside a merged cell but not at its
				// origin have no Cell and are skipped.
				if (selected_cell.First > -1 && selected_cell.Second > -1)
				{
					int col = Grid.GetColumn(border);
					int rw = Grid.GetRow(border);
					int min_rw = rw < selected_cell.First ? rw : selected_cell.First;
					int max_rw = rw > selected_cell.First ? rw : selected_cell.First;
					int min_col = col < selected_cell.Second ? col : selected_cell.Second;
					int max_col = col > selected_cell.Second ? col : selected_cell.Second;

					for (int rw1 = min_rw; rw1 <= max_rw; rw1++)
						for (int col1 = min_col; col1 <= max_col; col1++)
						{
							Cell cell = model.Cells.FirstOrDefault(o => o.Row == rw1 && o.Column == col1);
							if (cell != null)
								cell.ColorBorder = new SolidColorBrush(Colors.Blue);
						}

					selected_cell = new Pair<int, int>(-1, -1);
				}
				else
				{
					// Brushes are compared by their string (the color) rather than by reference,
					// because each assignment creates a new SolidColorBrush instance.
					String brush_blue = new SolidColorBrush(Colors.Blue).ToString();
					foreach (Cell c in model.Cells.Where(o => o.ColorBorder.ToString() == brush_blue))
					{
						// Un-selecting restores the state color. A formula cell turns orange if
						// IsPrevPeriod and yellow otherwise, an editable cell turns red, and a
						// read-only cell turns black.
						if (!c.Formula.IsNullOrEmpty())
							c.ColorBorder = c.IsPrevPeriod 
										? new SolidColorBrush(Colors.Orange) 
										: new SolidColorBrush(Colors.Yellow);
						else if (!c.IsReadonly)
							c.ColorBorder = new SolidColorBrush(Colors.Red);
						else
							c.ColorBorder = new SolidColorBrush(Colors.Black);
					}

					// The clicked cell becomes the anchor and is painted blue on its own, so a
					// single click is already a one-cell selection.
					int column = Grid.GetColumn(border);
					int row = Grid.GetRow(border);
					selected_cell = new Pair<int, int>(row, column);


					Cell sender_cell = model.Cells.FirstOrDefault(o => o.Row == row && o.Column == column);
					if (sender_cell != null)
						sender_cell.ColorBorder = new SolidColorBrush(Colors.Blue);
				}
			}
		}

		void tb_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			IInputElement newElement = e.NewFocus;
			// When focus moves to a Button, its command runs here, before this paragraph's blue
			// border is reset below. Commands that look for blue paragraphs can therefore still
			// find it. A ContextMenu leaves the edit box open.
			if (newElement is Button)
				((Button)newElement).Command.Execute(null);

			if (newElement is ContextMenu)
				return;

            // Parent is null once the box has been detached from its border, and nothing is
            // restored in that case.
            Border border = (Border)((TextBox)sender).Parent;
			if (border != null)
			{
				Paragraph p = GetParagraph(border);
				if (p != null)
				{
					TextBlock tb = new TextBlock();
					tb.Text = p.Text;
                    tb.Style = p.FontAndParagraphFormat.Style;
					border.Child = tb;
					// The closed editor shows the current p.Text. The border returns to black for
					// read-only paragraphs and red for editable ones, which ends the paragraph's
					// selection.
					p.ColorBorder = p.IsReadonly ? new SolidColorBrush(Colors.Black) : new SolidColorBrush(Colors.Red);
					if (newElement is Button)
						Name.Focus();
				}
			}
		}

		/// <summary>
		/// Resolves a paragraph border to its model object. The parent grid's Tag gives the sheet
		/// index, and the border's "W&lt;number&gt;" Tag is the lookup key. This works for
		/// top-level paragraphs and for those inside a table grid, because both parent grids carry
		/// the sheet index.
		/// </summary>
		Paragraph GetParagraph(Border _border)
		{
			Grid grid = (Grid)_border.Parent;
			ReportData.Model model = ModelObj.Models[grid.Tag.ToInt()];

			return model.GetParagraph(_border.Tag.ToString());
		}

		/// <summary>
		/// Обновляет стиль _cell_style
		/// </summary>
		/// <param name="_cell_style">Стиль ячейки</param>
		/// <param name="_cellValue">Значение ячейки</param>
		void UpdateStyle(System.Windows.Style _cell_style, Cell_Value _cellValue)
		{
			// Each non-null font attribute of the value replaces or adds a setter on this style,
			// and null attributes keep whatever the BasedOn style gives. For a newly created style
			// the own Setters start empty, so each set attribute adds an overriding setter.
			if (_cellValue.Font_Color != null)
			{
				SetterBase o = _cell_style.Setters.FirstOrDefault(o1 => ((System.Windows.Setter)o1).Property == TextBlock.ForegroundProperty);
				if (o != null)
					((System.Windows.Setter)o).Value = _cellValue.Font_Color;
				else 
					_cell_style.Setters.Add(new Setter(TextBlock.ForegroundProperty, _cellValue.Font_Color));
			}
			if (_cellValue.Font_IsBold != null)
			{
				SetterBase o = _cell_style.Setters.FirstOrDefault(o1 => ((System.Windows.Setter)o1).Property == TextBlock.FontWeightProperty);
				if (o != null)
					((System.Windows.Setter)o).Value = _cellValue.Font_IsBold.Value ? FontWeights.Bold : FontWeights.Normal;
				else
					_cell_style.Setters.Add(new Setter(TextBlock.FontWeightProperty, _cellValue.Font_IsBold.Value ? FontWeights.Bold : FontWeights.Normal));
			}
			if (_cellValue.Font_Size != null)
			{
				SetterBase o = _cell_style.Setters.FirstOrDefault(o1 => ((System.Windows.Setter)o1).Property == TextBlock.FontSizeProperty);
				if (o != null)
					((System.Windows.Setter)o).Value = _cellValue.Font_Size;
				else
					_cell_style.Setters.Add(new Setter(TextBlock.FontSizeProperty, _cellValue.Font_Size));
			}
			if (_cellValue.Font_IsUnderline != null)
			{
				// Underline true sets or adds an Underline setter. False only removes an underline
				// setter held by this style itself, so an underline inherited through BasedOn
				// stays in effect.
				SetterBase o = _cell_style.Setters.FirstOrDefault(o1 => ((System.Windows.Setter)o1).Property == TextBlock.TextDecorationsProperty);
				if (o != null)
				{
					if (_cellValue.Font_IsUnderline.Value)
						((System.Windows.Setter)o).Value = TextDecorations.Underline;
					else
						_cell_style.Setters.Remove(o);
				}
				else
				{
					if (_cellValue.Font_IsUnderline.Value)
						_cell_style.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, TextDecorations.Underline));
				}
			}
			if (_cellValue.Font_IsItalic != null)
			{
				SetterBase o = _cell_style.Setters.FirstOrDefault(o1 => ((System.Windows.Setter)o1).Property == TextBlock.FontStyleProperty);
				if (o != null)
					((System.Windows.Setter)o).Value = _cellValue.Font_IsItalic.Value ? FontStyles.Italic : FontStyles.Normal;
				else
					_cell_style.Setters.Add(new Setter(TextBlock.FontStyleProperty, _cellValue.Font_IsItalic.Value ? FontStyles.Italic : FontStyles.Normal));
			}
		}

		/// <summary>
		/// Only content-related property names mark the window dirty. ColorBorder changes made by
		/// selection do not, so clicking around never triggers the unsaved-changes prompt.
		/// </summary>
		void d_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Text" || e.PropertyName == "Models_Revision" || e.PropertyName == "Models_Name" ||
                e.PropertyName == "IsReadonly" || e.PropertyName == "Formula" ||
                e.PropertyName == "Excess" || e.PropertyName == "Increment")
				IsChange = true;
		}
		#endregion

		#region Методы обработки
        /// <summary>
        /// Moving focus first lets pending edits reach the model. Focusing Name ends any open
        /// paragraph edit box through its LostKeyboardFocus handler. Pulling focus off Name commits
        /// its binding, which by default updates on lost focus.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (Name.IsFocused)
                ReportData.BaseReportObj.ClearFocus();
            else
                Name.Focus();
        	if (IsChange)
        	{
        		// Cancel keeps the window open. Yes keeps it open only if Save itself returns
        		// Cancel. No closes and drops the changes.
        		MessageBoxResult rez = MessageBox.Show("Имеются несохраненные изменения, сохранить?", "Закрытие шаблона",
        		                                       MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
        		if (rez == MessageBoxResult.Cancel)
        			e.Cancel = true;
				else if (rez == MessageBoxResult.Yes)
				{
					MessageBoxResult t_rez = Save();
					if (t_rez == MessageBoxResult.Cancel)
						e.Cancel = true;
				}
            }
        }

		/// <summary>
		/// Only a Yes result counts as success. Example: a model loaded as name "A", revision "1"
		/// and renamed to "B" is saved with SaveToXml("A", "1", ""). After Yes, Old_Name becomes
		/// "B", so the next save is keyed by the new name. Any other result leaves IsChange set.
		/// </summary>
		MessageBoxResult Save()
		{
			MessageBoxResult rez = ModelObj.SaveToXml(Old_Name, Old_Revision, "");
			if (rez == MessageBoxResult.Yes)
			{
				Old_Name = ModelObj.Models_Name;
				Old_Revision = ModelObj.Models_Revision;
				IsChange = false;
			}

			return rez;
		}
        #endregion

        #region Методы обработки выполнения команд
        private void cSave(object sender, ExecutedRoutedEventArgs e)
        {
            // The result is ignored here because Save has already updated the baseline and
            // IsChange.
            Save();
        }

        private void cCanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void cExit(object sender, ExecutedRoutedEventArgs e)
        {
            // Close runs Window_Closing, so exiting through the command also gets the
            // unsaved-changes prompt.
            this.Close();
        }

        private void cCanExit(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

		/// <summary>
		/// Acts on the selected tab. Blue paragraphs or cells turn red and become editable, and the
		/// recolor also ends their selection.
		/// </summary>
		private void cSetEdit(object sender, ExecutedRoutedEventArgs e)
		{
			ReportData.Model model = ModelObj.Models[Tab.SelectedIndex];
			String brush_blue = new SolidColorBrush(Colors.Blue).ToString();
			if (model.IsWord)
			{
				foreach (ParagraphOrTable pOrT in model.ParagraphOrTables)
				{
					if (pOrT.Paragraph != null)
					{
						if (pOrT.Paragraph.ColorBorder.ToString() == brush_blue)
						{
							pOrT.Paragraph.ColorBorder = new SolidColorBrush(Colors.Red);
								pOrT.Paragraph.IsReadonly = false;
						}
					}
					else
					{
						foreach (Paragraph p in pOrT.Paragraphs.Where(o => o.ColorBorder.ToString() == brush_blue))
						{
							p.ColorBorder = new SolidColorBrush(Colors.Red);
							p.IsReadonly = false;
						}
					}
				}
			}
			else
			{
				foreach (Cell c in model.Cells.Where(o => o.ColorBorder.ToString() == brush_blue))
				{
					c.ColorBorder = new SolidColorBrush(Colors.Red);
					c.IsReadonly = false;
				}
			}
		}

		private void cCanSetEdit(object sender, CanExecuteRoutedEventArgs e)
		{
			// Tab may still be null when command state is queried before the named element is
			// connected. CanExecute then stays at its default of false.
			if (Tab != null)
			{
				ReportData.Model model = ModelObj.Models[Tab.SelectedIndex];
				String brush_blue = new SolidColorBrush(Colors.Blue).ToString();
				if(model.IsWord)
					e.CanExecute = model.ParagraphOrTables != null && model.ParagraphOrTables.Any(o => 
											o.Paragraph != null && o.Paragraph.ColorBorder.ToString() == brush_blue || 
											o.Paragraphs != null && o.Paragraphs.Any(ob => ob.ColorBorder.ToString() == brush_blue));
				else
					e.CanExecute = model.Cells != null && model.Cells.Any(o => o.ColorBorder.ToString() == brush_blue);
			}
		}

		/// <summary>
		/// Mirror of cSetEdit. Blue items turn black and read-only, and any formula they hold is
		/// left unchanged.
		/// </summary>
		private void cUnSetEdit(object sender, ExecutedRoutedEventArgs e)
		{
			ReportData.Model model = ModelObj.Models[Tab.SelectedIndex];
			String brush_blue = new SolidColorBrush(Colors.Blue).ToString();
			if (model.IsWord)
			{
				foreach (ParagraphOrTable pOrT in model.ParagraphOrTables)
				{
					if (pOrT.Paragraph != null)
					{
						if (pOrT.Paragraph.ColorBorder.ToString() == brush_blue)
						{
							pOrT.Paragraph.ColorBorder = new SolidColorBrush(Colors.Black);
							pOrT.Paragraph.IsReadonly = true;
						}
					}
					else
					{
						foreach (Paragraph p in pOrT.Paragraphs.Where(o => o.ColorBorder.ToString() == brush_blue))
						{
							p.ColorBorder = new SolidColorBrush(Colors.Black);
							p.IsReadonly = true;
						}
					}
				}
			}
			else
			{
				foreach (Cell c in model.Cells.Where(o => o.ColorBorder.ToString() == brush_blue))
				{
					c.ColorBorder = new SolidColorBrush(Colors.Black);
					c.IsReadonly = true;
				}
			}
		}

		private void cCanUnSetEdit(object sender, CanExecuteRoutedEventArgs e)
		{
			if (Tab != null)
			{
				ReportData.Model model = ModelObj.Models[Tab.SelectedIndex];
				String brush_blue = new SolidColorBrush(Colors.Blue).ToString();
				if (model.IsWord)
					e.CanExecute = model.ParagraphOrTables != null && model.ParagraphOrTables.Any(o =>
											o.Paragraph != null && o.Paragraph.ColorBorder.ToString() == brush_blue ||
											o.Paragraphs != null && o.Paragraphs.Any(ob => ob.ColorBorder.ToString() == brush_blue));
				else
					e.CanExecute = model.Cells != null && model.Cells.Any(o => o.ColorBorder.ToString() == brush_blue);
			}
		}

		/// <summary>
		/// Grid sheets only. Blue cells turn orange and get a HYPERLINK formula: the model GUID in
		/// braces followed by the R1C1-style reference RC[1] (same row, next column). String.Format
		/// fills indices 1 and 2 with the literal braces.
		/// </summary>
		private void cSetPrev(object sender, ExecutedRoutedEventArgs e)
		{
			ReportData.Model model = ModelObj.Models[Tab.SelectedIndex];

			String brush_blue = new SolidColorBrush(Colors.Blue).ToString();
			if (!model.IsWord)
			{
				foreach (Cell c in model.Cells.Where(o => o.ColorBorder.ToString() == brush_blue))
				{
					c.ColorBorder = new SolidColorBrush(Colors.Orange);
					c.Formula = String.Format("=HYPERLINK({1}{0}{2}RC[1])", ModelObj.Models_GUID, "{", "}");
				}
			}
		}

		private void cCanSetPrev(object sender, CanExecuteRoutedEventArgs e)
		{
			if (Tab != null)
			{
				ReportData.Model model = ModelObj.Models[Tab.SelectedIndex];
				String brush_blue = new SolidColorBrush(Colors.Blue).ToString();
				if (model.IsWord)
					e.CanExecute  = false;
				else
					e.CanExecute = model.Cells != null && model.Cells.Any(o => o.ColorBorder.ToString() == brush_blue);
			}
		}

		/// <summary>
		/// Clears the formula and recolors blue cells black. IsReadonly is not touched.
		/// </summary>
		private void cUnSetPrev(object sender, ExecutedRoutedEventArgs e)
		{
			ReportData.Model model = ModelObj.Models[Tab.SelectedIndex];

			String brush_blue = new SolidColorBrush(Colors.Blue).ToString();
			if (!model.IsWord)
			{
				foreach (Cell c in model.Cells.Where(o => o.ColorBorder.ToString() == brush_blue))
				{
					c.ColorBorder = new SolidColorBrush(Colors.Black);
					c.Formula = "";
				}
			}
		}

		private void cCanUnSetPrev(object sender, CanExecuteRoutedEventArgs e)
		{
			if (Tab != null)
			{
				ReportData.Model model = ModelObj.Models[Tab.SelectedIndex];
				String brush_blue = new SolidColorBrush(Colors.Blue).ToString();
				if (model.IsWord)
					e.CanExecute = false;
				else
					e.CanExecute = model.Cells != null && model.Cells.Any(o => o.ColorBorder.ToString() == brush_blue);
			}
		}

		/// <summary>
		/// Asks the dialog which checks to apply and where the compared data comes from. Nothing
		/// happens unless Excess or Increment was chosen.
		/// </summary>
		private void cSetVerification(object sender, ExecutedRoutedEventArgs e)
		{
			ReportData.Model model = ModelObj.Models[Tab.SelectedIndex];

			String brush_blue = new SolidColorBrush(Colors.Blue).ToString();
			if (!model.IsWord)
			{
				Dialogs.ModelSelectSource dlg = new Dialogs.ModelSelectSource { Owner = this.Owner };
				dlg.ShowDialog();
				if (dlg.Excess || dlg.Increment)
				{
					Source source = null;
					if (dlg.Model != null)
					{
						// The source model is looked up by GUID. If it is not yet registered, a
						// Source is added with one part named "<name>$<revision>" and a mapping
						// from the chosen sheet name to the model's GUID and name.
						source = ModelObj.GetSourceById(dlg.Model.Models_GUID.ToString());
						if (source == null)
						{
							Source t_source = new Source();
							t_source.Parts.Add(new Part(String.Format("{0}${1}", dlg.Model.Models_Name, dlg.Model.Models_Revision), new Pair<string, string>(), null));
							t_source.SheetNames.Add(new Pair<string, Pair<Guid, string>>(dlg.SheetName, new Pair<Guid, string>(dlg.Model.Models_GUID, dlg.Model.Models_Name)));
							source = t_source;
							ModelObj.Sources.Add(source);
						}
					}

					foreach (Cell c in model.Cells.Where(o => o.ColorBorder.ToString() == brush_blue))
					{
						// Zero deltas give a plain R or C. Example: Delta_Row 2 and Delta_Col 0
						// produce "=HYPERLINK({guid}R[2]C)". The formula is written only when a
						// source was found or created, but the flags and SourceInterval are set
						// either way.
						if(source != null)
							c.Formula = String.Format("=HYPERLINK({1}{0}{2}R{3}C{4})", 
										dlg.Model.Models_GUID,
										"{",
										"}",
										dlg.Delta_Row != 0 ? String.Format("[{0}]", dlg.Delta_Row) : "",
										dlg.Delta_Col != 0 ? String.Format("[{0}]", dlg.Delta_Col) : "");
						c.Excess = dlg.Excess;
						c.Increment = dlg.Increment;
						c.SourceInterval = dlg.Interval;
						// The icon layout is updated from the cell's border. A bare TextBlock gets
						// wrapped with a new icon, and an existing panel gets its icon tooltip
						// refreshed or an icon inserted at index 0. A panel with at most one child
						// is left as it is. Selected cells stay blue afterwards.
						Border b = AllBorders[c];
						UIElement element = b.Child;
						TextBlock tb = element as TextBlock;
						StackPanel p = null;
						if (tb == null)
						{
							p = element as StackPanel;
							if (p != null && p.Children.Count > 1)
								// ReSharper disable LoopCanBeConvertedToQuery
                                foreach (UIElement uiElement in p.Children)
								// ReSharper restore LoopCanBeConvertedToQuery
								{
									tb = uiElement as TextBlock;
									if (tb != null)
										break;
								}
						}
						if (tb != null)
						{
							if (p == null)
								ReplaceTextBoxOnStackPanel(b, tb, c);
							else
							{
								Image  img = p.Children[0] as Image;
								if (img != null)
									img.ToolTip = c.Excess 
												? String.Format("Проверка на превышение{0}", c.Increment ? "\r\nПроверка на существенное увеличение" : "")
												: "Проверка на существенное увеличение";
                                else
                                {
                                    Image image = new Image();
                                    image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("images/Help32.png", UriKind.Relative));
                                    image.Width = 16d;
                                    image.Height = 16d;
                                    image.ToolTip = c.Excess
                                                ? String.Format("Проверка на превышение{0}", c.Increment ? "\r\nПроверка на существенное увеличение" : "")
                                                : "Проверка на существенное увеличение";
                                    p.Children.Insert(0, image);
                                    tb.Width = b.ActualWidth - 16d;
                                }							
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the same icon-plus-text layout BindData uses for checked cells. The text is
		/// given the border's current width minus the 16-unit icon.
		/// </summary>
		void ReplaceTextBoxOnStackPanel(Border _border, TextBlock _textBlock, Cell _cell)
		{
			Image img = new Image()
			{
				Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("images/Help32.png", UriKind.Relative)),
				Width = 16d,
				Height = 16d,
				ToolTip = _cell.Excess
						? String.Format("Проверка на превышение{0}", _cell.Increment ? "\r\nПроверка на существенное увеличение" : "")
						: "Проверка на существенное увеличение"
            };

			StackPanel sp = new StackPanel();
			sp.Orientation = Orientation.Horizontal;
			// The panel must replace the TextBlock as the border's child before the TextBlock is
			// added to the panel. An element can have only one parent, so the Add would fail while
			// the border still held it.
			_border.Child = sp;

			sp.Children.Add(img);
			sp.Children.Add(_textBlock);
			_textBlock.Width = _border.ActualWidth - 16d;
		}

		private void cCanSetVerification(object sender, CanExecuteRoutedEventArgs e)
		{
			if (Tab != null)
			{
				ReportData.Model model = ModelObj.Models[Tab.SelectedIndex];
				String brush_blue = new SolidColorBrush(Colors.Blue).ToString();
				if (model.IsWord)
					e.CanExecute = false;
				else
					e.CanExecute = model.Cells != null && model.Cells.Any(o => o.ColorBorder.ToString() == brush_blue);
			}
		}

		/// <summary>
		/// Every blue cell is recolored black. Only cells with a check also lose their formula,
		/// flags and source interval, and have their icon removed.
		/// </summary>
		private void cUnSetVerification(object sender, ExecutedRoutedEventArgs e)
		{
			ReportData.Model model = ModelObj.Models[Tab.SelectedIndex];

			String brush_blue = new SolidColorBrush(Colors.Blue).ToString();
			if (!model.IsWord)
			{
				foreach (Cell c in model.Cells.Where(o => o.ColorBorder.ToString() == brush_blue))
				{
					c.ColorBorder = new SolidColorBrush(Colors.Black);
					if (c.Excess || c.Increment)
					{
						c.Formula = "";
						c.Excess = false;
						c.Increment = false;
						c.SourceInterval = null;
						RemoveStackPanel(AllBorders[c]);
					}
				}
			}
		}

		/// <summary>
		/// Expects the icon-plus-text panel layout, with the text at index 1. With more than two
		/// children only the icon is removed and the text keeps its reduced width. With exactly
		/// two, the text is taken out of the panel first and then put back as the border's own
		/// child at full width.
		/// </summary>
		void RemoveStackPanel(Border _border)
		{
			if (_border != null)
			{
				// ReSharper disable PossibleNullReferenceException
				StackPanel sp = (StackPanel)_border.Child;
				TextBlock tb = (TextBlock)sp.Children[1];
				if (sp.Children.Count > 2)
				{
					Image img = sp.Children[0] as Image;
					if (img != null)
                        sp.Children.Remove(img);
                    tb.Width = _border.ActualWidth - 16d;
				}
				else
				{
					sp.Children.Remove(tb);
					_border.Child = tb;
					tb.Width = _border.ActualWidth;
				}
				// ReSharper restore PossibleNullReferenceException
			}
		}

		private void cCanUnSetVerification(object sender, CanExecuteRoutedEventArgs e)
		{
			if (Tab != null)
			{
				ReportData.Model model = ModelObj.Models[Tab.SelectedIndex];
				String brush_blue = new SolidColorBrush(Colors.Blue).ToString();
				if (model.IsWord)
					e.CanExecute = false;
				else
					e.CanExecute = model.Cells != null && model.Cells.Any(o => o.ColorBorder.ToString() == brush_blue);
			}
		}
		#endregion

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Runs once the window has first drawn its content. A failed file checksum is only
            // reported, and the window stays open.
            if (!ModelObj.IsValidFile)
                MessageBox.Show("Ошибка контрольной суммы файла!", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
	}
}
