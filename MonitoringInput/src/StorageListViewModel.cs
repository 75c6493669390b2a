/*
 * Presents the outgoing and incoming items from local storage as one sortable, filterable list for
 * the window that owns it. The constructor fills an observable collection from the storage
 * singleton, takes the WPF default collection view over it and sorts it newest first. After that,
 * sorting and filtering act only on that view. Filters are kept per binding path, and both the
 * filter predicate and the Word export read values through the binding-based getValue helper.
 */
using Converter.Data;
using LocalStorage;
using Monitoring.Common.Controls.ListViewColumn;
using MonitoringInput.Wrappers;
using Shared.Base;
using Shared.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace MonitoringInput
{
    public class StorageListViewModel: BasePropertyChanged
    {
        #region Fields

        /// <summary>
        /// Window that created this model. It is used to close the window, as the owner when
        /// opening an item, and to reach its column header filter controls.
        /// </summary>
        private StorageListWindow _owner;

        #endregion

        #region Properties

        private ObservableCollection<StorageItemWrapper> _storageItems;
        public ObservableCollection<StorageItemWrapper> StorageItems
        {
            get { return _storageItems; }
            set 
            {
                _storageItems = value;
                RaisePropertyChanged("StorageItems");
            }
        }

        private StorageItemWrapper _selectedStorageItem;
        public StorageItemWrapper SelectedStorageItem
        {
            get { return _selectedStorageItem; }
            set
            {
                _selectedStorageItem = value;
                // Passing HasSelectedStorageItem as well keeps bindings to the derived flag
                // current, and re-querying OpenCommand enables or disables Open as soon as the
                // selection changes.
                RaisePropertyChanged("SelectedStorageItem", "HasSelectedStorageItem");
                OpenCommand.RaiseCanExecuteChanged();
            }
        }

        public bool HasSelectedStorageItem { get { return (SelectedStorageItem != null); } }

        private ListCollectionView _storageItemsView;
        public ListCollectionView StorageItemsView
        {
            get { return _storageItemsView; }
            set
            {
                _storageItemsView = value;
                RaisePropertyChanged("StorageItemsView");
            }
        }

        #endregion

        #region Commands

        #region ExitCommand

        public DelegateCommand ExitCommand { get; set; }

        private void onExitCommand(object data)
        {
            _owner.Close();
        }

        #endregion

        #region OpenCommand

        public DelegateCommand OpenCommand { get; set; }

        private void onOpenCommand(object data)
        {
            // canOpenCommand keeps this from running with a null selection.
            SelectedStorageItem.Open(_owner, ExternalData.CurrentUser.Instance );
        }

        private bool canOpenCommand(object data)
        {
            return (SelectedStorageItem != null);
        }

        #endregion

        #region SortCommand

        public DelegateCommand SortCommand { get; set; }

        private void onSortCommand(object data)
        {
            // The command parameter is the binding path of the clicked column, e.g.
            // "Data.CodeFrom".
            AddSortDescription(data.ToString());
        }

        private bool canSortCommand(object data)
        {
            return (data != null); 
        }

        #endregion

        #region SendToWordCommand

        public DelegateCommand SendToWordCommand { get; set; }

        private void onSendToWordCommand(object data)
        {
            var word = WordWork.TWordWork.GetWordWork();
            word.AddDocument("");
            // Walks the view rather than StorageItems, so the export holds only items that pass
            // the current filters, in the current sort order.
            foreach (StorageItemWrapper storageItem in StorageItemsView)
            {
                // Each item becomes one line: type text, creation date, CodeFrom and CodeTo,
                // separated by semicolons.
                word.TypeText(string.Format("{0}; {1}; {2}; {3}", storageItem.DocTypeText, getValue(storageItem, "Data.CreationDate"), storageItem.Data.CodeFrom, storageItem.Data.CodeTo));
                word.PressEnter();
            }
            word.Visible = true;
        }

        private bool canSendToWordCommand(object data)
        {
            return true;
        }

        #endregion

        #endregion

        #region Constructor

        public StorageListViewModel(StorageListWindow owner)
        {
            // Assigned first because fillSourceCollection ends with clearColumnFilters, which
            // reaches into the window.
            _owner = owner;

            ExitCommand = new DelegateCommand((o) => { onExitCommand(o); });
            OpenCommand = new DelegateCommand((o) => { onOpenCommand(o); }, (o) => { return canOpenCommand(o); }); 
            SortCommand = new DelegateCommand((o) => { onSortCommand(o); }, (o) => { return canSortCommand(o); });
            SendToWordCommand = new DelegateCommand((o) => { onSendToWordCommand(o); }, (o) => { return canSendToWordCommand(o); }); 

            StorageItems = new ObservableCollection<MonitoringInput.Wrappers.StorageItemWrapper>();
            fillSourceCollection();
            // The default view is shared with controls bound to StorageItems, so sorting and
            // filtering it changes what the list shows.
            StorageItemsView = CollectionViewSource.GetDefaultView(StorageItems) as ListCollectionView;

            // Starts newest first. AddSortDescription sees this single description, so a first
            // click on the date column flips it to ascending.
            StorageItemsView.SortDescriptions.Add(new SortDescription("Data.CreationDate", ListSortDirection.Descending));
        }

        #endregion
        
        /// <summary>
        /// Adds the Send list and then the Receive list of each of the eight storage categories,
        /// sixteen sources in all. Every entry is wrapped. The order of addition does not decide
        /// the displayed order, because the view is sorted.
        /// </summary>
        private void fillSourceCollection()
        {
            foreach (var report in Storage.Instance.PwdRequests.Send) StorageItems.Add(new StorageItemWrapper(report));
            foreach (var report in Storage.Instance.PwdRequests.Receive) StorageItems.Add(new StorageItemWrapper(report));
            foreach (var report in Storage.Instance.PwdResponses.Send) StorageItems.Add(new StorageItemWrapper(report));
            foreach (var report in Storage.Instance.PwdResponses.Receive) StorageItems.Add(new StorageItemWrapper(report));
            foreach (var report in Storage.Instance.Reports.Send) StorageItems.Add(new StorageItemWrapper(report));
            foreach (var report in Storage.Instance.Reports.Receive) StorageItems.Add(new StorageItemWrapper(report));
            foreach (var report in Storage.Instance.Templates.Send) StorageItems.Add(new StorageItemWrapper(report));
            foreach (var report in Storage.Instance.Templates.Receive) StorageItems.Add(new StorageItemWrapper(report));
            foreach (var report in Storage.Instance.Tickets.Send) StorageItems.Add(new StorageItemWrapper(report));
            foreach (var report in Storage.Instance.Tickets.Receive) StorageItems.Add(new StorageItemWrapper(report));
            foreach (var report in Storage.Instance.UserInformations.Send) StorageItems.Add(new StorageItemWrapper(report));
            foreach (var report in Storage.Instance.UserInformations.Receive) StorageItems.Add(new StorageItemWrapper(report));
            //Разрешение на ввод пустого набора
            foreach (var report in Storage.Instance.PermissionOnEmptyRequests.Send) StorageItems.Add(new StorageItemWrapper(report));
            foreach (var report in Storage.Instance.PermissionOnEmptyRequests.Receive) StorageItems.Add(new StorageItemWrapper(report));
            foreach (var report in Storage.Instance.PermissionOnEmptyResponses.Send) StorageItems.Add(new StorageItemWrapper(report));
            foreach (var report in Storage.Instance.PermissionOnEmptyResponses.Receive) StorageItems.Add(new StorageItemWrapper(report));
            
            clearColumnFilters();
        }

        #region Sort

        /// <summary>
        /// Keeps at most one sort description. Clicking the column that is already sorted toggles
        /// its direction. Any other column, or a view with zero or several descriptions, starts
        /// ascending. Example: with Data.CreationDate descending, a click on Data.CreationDate
        /// gives ascending, and a click on Data.CodeTo then gives Data.CodeTo ascending.
        /// </summary>
        public void AddSortDescription(string propertyName)
        {
            if (StorageItemsView.SortDescriptions.Count == 1)
            {
                SortDescription sortDesc = StorageItemsView.SortDescriptions[0];

                if (sortDesc.PropertyName == propertyName)
                {
                    var direction = sortDesc.Direction == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                    // SortDescription is a struct held in the collection, so the direction is
                    // changed by replacing the entry.
                    StorageItemsView.SortDescriptions.Clear();
                    StorageItemsView.SortDescriptions.Add(new SortDescription(propertyName, direction));
                }
                else
                {
                    StorageItemsView.SortDescriptions.Clear();
                    StorageItemsView.SortDescriptions.Add(new SortDescription(propertyName, ListSortDirection.Ascending));
                }
            }
            else
            {
                StorageItemsView.SortDescriptions.Clear();
                StorageItemsView.SortDescriptions.Add(new SortDescription(propertyName, ListSortDirection.Ascending));
            }
        }

        #endregion

        #region Filters

        /// <summary>
        /// Maps a column's binding path to the filter items chosen for it. There is one entry per
        /// column, and AddFilter replaces it.
        /// </summary>
        Dictionary<String, IEnumerable<FilterColItem>> _filters = new Dictionary<string, IEnumerable<FilterColItem>>();

        private void clearColumnFilters()
        {
            _owner.colHeaderDocType.ClearFilters();
            _owner.colHeaderCreationDate.ClearFilters();
            _owner.colHeaderCodeFrom.ClearFilters();
            _owner.colHeaderCodeTo.ClearFilters();
        }

        /// <summary>
        /// Clearing a path that has no entry is harmless, and the view is re-filtered either way.
        /// </summary>
        public void ClearFilter(string pathFilter)
        {
            if (_filters.ContainsKey(pathFilter))
                _filters.Remove(pathFilter);
            applyFilter();
        }

        public void AddFilter(ColFilterArg filterArg)
        {
            if (_filters.ContainsKey(filterArg.PathFilter))
                _filters.Remove(filterArg.PathFilter);
            _filters.Add(filterArg.PathFilter, filterArg.FilterColItems);
            applyFilter();
        }

        private void applyFilter()
        {
            // Resetting to null first makes the assignment a real change, so the view re-runs the
            // predicate over every item even though the same delegate is set again.
            StorageItemsView.Filter = null;
            StorageItemsView.Filter = filter;
        }

        /// <summary>
        /// An item passes only if it matches every column filter. Within a column, it matches if
        /// any checked filter item's Data has the same string form as the item's value. Columns
        /// with an empty item list, or whose first item is null, are ignored. Example: with a
        /// CodeFrom filter of {A checked, B unchecked}, an item with CodeFrom B fails.
        /// </summary>
        private bool filter(object data)
        {
            var item = data as StorageItemWrapper;

            foreach (var kv in _filters)
            {
                var pathFilter = kv.Key;
                var filterItems = kv.Value;

                var dataValue = getValue(data, pathFilter);

                if (filterItems.Any())
                {
                    var first = filterItems.FirstOrDefault();
                    if (first == null) 
                        continue;
                
                    // Null on both sides compares equal, so a checked item with null Data matches
                    // items whose value is null.
                    var matches = filterItems.Any(a => a.Data?.ToString() == dataValue?.ToString() && a.IsChecked);

                    if (!matches)
                        return false;
                }                
            }

            return true;
        }

        /// <summary>
        /// Resolves a dotted property path on any object. It binds a throwaway element's Tag to the
        /// path and reads the Tag back. A path that does not resolve leaves Tag at its default,
        /// null.
        /// </summary>
        private object getValue(object item, string path)
        {
            FrameworkElement target = new FrameworkElement();
            Binding binding = new Binding(path);
            binding.Source = item;
            target.SetBinding(FrameworkElement.TagProperty, binding);
            return target.Tag;
        }

        #endregion
    }
}
