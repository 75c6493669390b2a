/*
 * Code-behind for a tree editor whose logic lives in DistribTreeEditViewModel, reached through
 * DataContext. Tree events are forwarded to the view model's commands: double-click and Enter edit
 * the selected node, Delete removes it, and the Find routed command maps to SearchOrgCommand. When
 * the view model reports changed tree items, closing asks whether to save. The other handlers keep
 * the matching item in view during a search and make a right-click select the node under the
 * mouse.
 */
namespace MonitoringInput.Distribute {
	#region Using Directives
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Microsoft.Win32;
    using Converter;
    

	#endregion

	public partial class DistribTreeEditWindow : Window {
        #region DependencyProperties

        public DistribTreeEditViewModel ViewModel {
            get { return this.DataContext as DistribTreeEditViewModel; }
            set { this.DataContext = value; }
        }

        #endregion

        #region Constructors
        /// <summary>
		/// Конструктор
		/// </summary>
		public DistribTreeEditWindow() { 
			this.InitializeComponent();
		}

        #endregion

        #region Private

        private void treeView_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            // The command is invoked directly, not through a binding, so CanExecute must be
            // checked first.
            if (ViewModel.EditNodeCommand.CanExecute(null))
                ViewModel.EditNodeCommand.Execute(null);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            // Yes saves and closes, No closes without saving, Cancel keeps the window open;
            // nothing is asked when there are no changes.
            if (ViewModel.HasChangesTreeItems) { 
                MessageBoxResult result = MessageBox.Show("Данные были изменены. Сохранить изменения?", "Мониторинг",
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);
                if (result == MessageBoxResult.Cancel) { 
                    e.Cancel = true;
                }
                else if (result == MessageBoxResult.No) {
                    e.Cancel = false;
                }
                else if (result == MessageBoxResult.Yes) {
                    ViewModel.SaveTreeItemsToFile();
                    e.Cancel = false;
                }
            }
        }

        private void treeView_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Return) { 
                if (ViewModel.EditNodeCommand.CanExecute(null))
                    ViewModel.EditNodeCommand.Execute(null);
            }
            else if (e.Key == System.Windows.Input.Key.Delete) { 
                if (ViewModel.RemoveNodeCommand.CanExecute(null))
                    ViewModel.RemoveNodeCommand.Execute(null);
            }
        }

        private void TreeViewItem_Selected(object sender, RoutedEventArgs e) {
            // Scrolling to the selected item happens only while the search window is visible.
            if (!ViewModel.IsSearchWindowVisible) return;

            TreeViewItem tviSource = e.OriginalSource as TreeViewItem;
            Member memberSource = tviSource.DataContext as Member;

            TreeViewItem tvi = sender as TreeViewItem;
            Member member = tvi.DataContext as Member;
            // Selected bubbles, so this runs on each ancestor TreeViewItem too; comparing codes
            // limits BringIntoView to the item whose Member matches the one actually selected.
            if (member.Code != memberSource.Code)
                return;
            tvi.BringIntoView();
        }

        private void TreeViewItem_MouseRightButtonDown(object sender, System.Windows.Input.MouseEventArgs e) {
            TreeViewItem item = sender as TreeViewItem;
            if (item == null)
                return;

            // Walks up the visual tree from the clicked element to the nearest Grid, whose Tag
            // carries the Member.
            DependencyObject src = e.OriginalSource as DependencyObject;
            while (src != null) {
                if (src is Grid)
                    break;
                src = VisualTreeHelper.GetParent(src);
            }

            Member member = (src as Grid).Tag as Member;
            if (member == null)
                return;

            // Right-click selects only nodes whose AppLevel is one of the available levels.
            if (!Member.AvailableAppLevels.Contains(member.AppLevel))
                return;

            // Selecting both the Member and the TreeViewItem and focusing the item makes the
            // right-clicked node the current one.
            member.IsSelected = true;

            item.IsSelected = true;
            item.Focus();
        }

        private void commandFind_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            // Before DataContext is set, CanExecute stays at its default of false.
            if (ViewModel == null)
                return;
            e.CanExecute = ViewModel.SearchOrgCommand.CanExecute(null);
            // Marking the event handled stops the routed command from being processed further up.
            e.Handled = true;
        }

        private void commandFind_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            if (ViewModel == null)
                return;
            ViewModel.SearchOrgCommand.Execute(null);
            e.Handled = true;
        }

        #endregion
    }
}
