/*
 * Code-behind for the storage list window. It exposes its DataContext as the view model and
 * forwards double-click, Enter key and column filter events to it, which then does the opening and
 * filtering.
 */
using Monitoring.Common.Controls.ListViewColumn;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MonitoringInput
{
    public partial class StorageListWindow: Window
    {
        #region ViewModel

        public StorageListViewModel ViewModel 
        {
            // Yields null when the DataContext is anything other than a StorageListViewModel.
            get { return this.DataContext as StorageListViewModel; }
            set { DataContext = value; }
        }

        #endregion

        #region Constructor

        public StorageListWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region EventHandler ListView


        private void ListViewItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var item = (sender as ListViewItem).Content as MonitoringInput.Wrappers.StorageItemWrapper;
            if (item == null) return;
            // Selects the clicked item only when nothing is selected. Otherwise OpenCommand opens
            // the current selection.
            if (ViewModel.SelectedStorageItem == null) ViewModel.SelectedStorageItem = item;
            if (ViewModel.OpenCommand.CanExecute(null)) ViewModel.OpenCommand.Execute(null);
        }

        private void VirtualizingStackPanel_CleanUpVirtualizedItem(object sender, System.Windows.Controls.CleanUpVirtualizedItemEventArgs e)
        {
        }

        // Открыть форму по Enter
        private void ListBoxItem_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                if (ViewModel.OpenCommand.CanExecute(null))
                {
                    ViewModel.OpenCommand.Execute(null);
                    // Marked handled only when the open actually ran, so other keys and a blocked
                    // open still propagate.
                    e.Handled = true;
                }
        }


        #endregion

        #region Event Handler Column Filter

        private void colFilter_FilterAccepted(object sender, ColFilterArg e)
        {
            if (ViewModel != null)
                ViewModel.AddFilter(e);
        }

        private void colFilter_FilterCleared(object sender, Shared.Event.TEventArgs<string> e)
        {
            if (ViewModel != null)
                ViewModel.ClearFilter(e.Data);
        }

        #endregion
    }
}
