/*
 * Code-behind for the editing tree window: it routes mouse and key gestures on tree items to the
 * view model's commands. It also lets the view model cancel closing while changes are unsaved. The
 * view model is kept in DataContext and read back through ViewModel.
 */
using Converter.Data;
using Shared.Command;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MonitoringInput.OrgStructure
{
    /// <summary>
    /// Interaction logic for OrgStructureWindow.xaml
    /// </summary>
    public partial class OrgStructureWindow : Window
    {
        public OrgStructureViewModel ViewModel
        {
            get { return this.DataContext as OrgStructureViewModel; }
            set { this.DataContext = value; }
        }

        public OrgStructureWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Right-click selects the item under the pointer first, so commands started from it act on
        /// that item rather than the previous selection.
        /// </summary>
        private void TreeViewItem_MouseRightButtonDown(object sender, MouseEventArgs e)
        {
            TreeViewItem selectedItem = sender as TreeViewItem;
            if (selectedItem != null)
            {
                OrgMember orgMember = selectedItem.DataContext as OrgMember;
                if (orgMember == null)
                    return;
                orgMember.IsSelected = true;
            }
        }

        /// <summary>
        /// Each enclosing TreeViewItem also receives the double click. Comparing the clicked
        /// element's data with the sender's lets only the item whose own content was hit run the
        /// edit, while ancestors return.
        /// </summary>
        private void TreeViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            if (element == null)
                return;

            OrgMember orgMember2 = element.DataContext as OrgMember;
            OrgMember orgMember = (sender as TreeViewItem).DataContext as OrgMember;
            if (!orgMember.Equals(orgMember2))
                return;

            if (ViewModel.EditNodeCommand.CanExecute(null))
                ViewModel.EditNodeCommand.Execute(null);
        }

        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ViewModel.OnTreeItemSelectionChanged();
        }

        /// <summary>
        /// Return edits, Delete removes and the plus key adds a child. The null checks cover a
        /// model built without the add and remove commands. Each of these keys is marked handled so
        /// the tree does not process it too.
        /// </summary>
        private void TreeViewItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                if (ViewModel.EditNodeCommand.CanExecute(null))
                    ViewModel.EditNodeCommand.Execute(null);
            }
            else if (e.Key == Key.Delete)
            {
                e.Handled = true;
                if (ViewModel.RemoveNodeCommand != null && ViewModel.RemoveNodeCommand.CanExecute(null))
                    ViewModel.RemoveNodeCommand.Execute(null);
            }
            else if (e.Key == Key.OemPlus)
            {
                e.Handled = true;
                if (ViewModel.AddNodeCommand != null && ViewModel.AddNodeCommand.CanExecute(null))
                    ViewModel.AddNodeCommand.Execute(null);
            }
        }

        /// <summary>
        /// AskSaveChanges returns false on Cancel, which cancels the close; with no changes the
        /// window closes without asking.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (ViewModel.HasChanges)
                e.Cancel = !ViewModel.AskSaveChanges();
        }
    }
}
