/*
 * Backs the history window. Each supplied item is wrapped in a StorageItemWrapper, and the items
 * are shown through the collection's default view, sorted newest first by Data.CreationDate.
 * Commands close the window or open the selected item with the window as owner and the stored
 * user.
 */
using System.Collections.Generic;
using System.Windows.Data;
using System.ComponentModel;
using MonitoringInput.Wrappers;
using MonitoringInput.ExternalData;
using System.Windows;
using Converter.Data;
using Shared;
using Shared.Command;
using Shared.Base;
using System.Collections.ObjectModel;

namespace MonitoringInput
{
    public class HistoryViewModel : BasePropertyChanged
    {
        HistoryWindow _owner;
        private ObservableCollection<StorageItemWrapper> _historyItems;
        private ListCollectionView _historyItemsView;
        private StorageItemWrapper _selectedStorageItemWrapper;
        BaseUser _user;

        public ObservableCollection<StorageItemWrapper> HistoryItems
        {
            get { return _historyItems; }
            set
            {
                _historyItems = value;
                RaisePropertyChanged("HistoryItems");
            }
        }
        public ListCollectionView HistoryItemsView
        {
            get { return _historyItemsView; }
            set
            {
                _historyItemsView = value;
                RaisePropertyChanged("HistoryItemsView");
            }
        }

        public StorageItemWrapper SelectedStorageItemWrapper
        {
            get { return _selectedStorageItemWrapper; }
            set
            {
                _selectedStorageItemWrapper = value;
                RaisePropertyChanged("SelectedStorageItemWrapper");

                // Re-evaluates Open's availability on every selection change. OpenCommand must
                // already exist when this setter runs, which the constructor ensures.
                OpenCommand.RaiseCanExecuteChanged();
            }
        }

        #region Commands
        public DelegateCommand ExitCommand { get; set; }
        private void onExitCommand(object data)
        {
            _owner.Close();
        }

        private bool canExitCommand(object data)
        {
            return true;
        }

        public DelegateCommand OpenCommand { get; set; }
        private void onOpenCommand(object data)
        {
            // Only reachable when a selection exists, because canOpenCommand gates it.
            SelectedStorageItemWrapper.Open(_owner, _user);
        }

        private bool canOpenCommand(object data)
        {
            return SelectedStorageItemWrapper != null;
        }

        public DelegateCommand OpenItemCommand { get; set; }
        private void onOpenItemCommand(object data)
        {
            SelectedStorageItemWrapper.Open(_owner, _user);
        }

        /// <summary>
        /// Availability depends on the command parameter being non-null, while the action itself
        /// opens SelectedStorageItemWrapper.
        /// </summary>
        private bool canOpenItemCommand(object data)
        {
            return data != null;
        }


        #endregion Commands

        public HistoryViewModel(HistoryWindow owner, IEnumerable<BaseItemData> sourceData, BaseUser user)
        {
            _owner = owner;
            _user = user;

            ExitCommand = new DelegateCommand(onExitCommand, canExitCommand);
            OpenItemCommand = new DelegateCommand(onOpenItemCommand, canOpenItemCommand);
            // Commands are created before any binding can set the selection, so the setter's
            // RaiseCanExecuteChanged call has a target.
            OpenCommand = new DelegateCommand(onOpenCommand, canOpenCommand);

            HistoryItems = new ObservableCollection<StorageItemWrapper>();

            // The default view is shared by every binding to HistoryItems, so they all see this
            // sort. WPF returns a ListCollectionView for IList sources such as
            // ObservableCollection, which makes the cast valid.
            HistoryItemsView = (ListCollectionView)CollectionViewSource.GetDefaultView(HistoryItems);
            // Sorts by a nested property path, newest first. Items added later are placed in order
            // because the view tracks the collection.
            HistoryItemsView.SortDescriptions.Add(new SortDescription("Data.CreationDate", ListSortDirection.Descending));

            // sourceData must not be null; the foreach throws on null. Each item is wrapped once,
            // and duplicates stay as separate rows.
            foreach(var itm in sourceData)            
                HistoryItems.Add(new StorageItemWrapper(itm));
            
        }
    }
}
