/*
 * Code-behind for the history window. Right-click selects the item under the pointer. A double
 * click on an item's own content, or the Return key, opens the selected member through the view
 * model's open command. The view model lives in DataContext.
 */
using Converter.Data;
using Shared.Command;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MonitoringInput.OrgStructure
{
    /// <summary>
    /// Interaction logic for OrgViewWithHistoryWindow.xaml
    /// </summary>
    public partial class OrgViewWithHistoryWindow : Window
    {
        public OrgViewWithHistoryViewModel ViewModel
        {
            get { return this.DataContext as OrgViewWithHistoryViewModel; }
            set { this.DataContext = value; }
        }
        public OrgViewWithHistoryWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selects the right-clicked item so any action started from it targets that item.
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
        /// Ancestor items also receive the double click; the data comparison lets only the item
        /// whose own content was clicked open it.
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

            if (ViewModel.OpenOrgMemberCommand.CanExecute(null))
                ViewModel.OpenOrgMemberCommand.Execute(null);
        }

        /// <summary>
        /// No command refresh is needed here because the open command's CanExecute always returns
        /// true.
        /// </summary>
        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            
        }

        /// <summary>
        /// Only Return is handled; other keys keep the tree's default behaviour.
        /// </summary>
        private void TreeViewItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (ViewModel.OpenOrgMemberCommand.CanExecute(null))
                    ViewModel.OpenOrgMemberCommand.Execute(null);
                e.Handled = true;
            }
        }

    }
}
