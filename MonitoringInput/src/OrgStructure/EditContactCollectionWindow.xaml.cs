/*
 * Provides a modal dialog for editing a list of contact entries of one kind, such as phones or
 * emails, where each entry has a value and a type label. The window's DataContext holds a view
 * model built on BaseEditContactCollectionViewModel, which keeps the column headers, the title and
 * the comma-separated list of allowed types. EditContactCollectionViewModel<T> copies the caller's
 * items into its own ObservableCollection. It opens an EditContactItemWindow for each new entry,
 * and its OK and Cancel commands record the choice in Result before closing the owner window.
 * After ShowDialog returns, the caller reads Result and DataItems and then calls Dispose once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Converter.Data;
using Shared.Base;
using Shared.Command;

namespace MonitoringInput.OrgStructure
{
    /// <summary>
    /// Non-generic base, so EditContactCollectionWindow.ViewModel can hold the view model for any
    /// contact type T.
    /// </summary>
    public abstract class BaseEditContactCollectionViewModel : BasePropertyChanged
    {
        protected EditContactCollectionWindow _owner;
        protected string _col1Name;
        protected string _col2Name;
        protected string _title;

        public MessageBoxResult Result { get; protected set; }

        public string Col1Name
        {
            get
            {
                return _col1Name;
            }
            set
            {
                _col1Name = value;
                RaisePropertyChanged("Col1Name");
            }
        }

        public string Col2Name
        {
            get
            {
                return _col2Name;
            }
            set
            {
                _col2Name = value;
                RaisePropertyChanged("Col2Name");
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// Comma-separated list of allowed type labels. It is split each time an item is added, not
        /// once in the constructor.
        /// </summary>
        protected string _dataTypesString { get; set; }

        /// <summary>
        /// Leaves _owner and _dataTypesString null and Result at MessageBoxResult.None; only the
        /// other constructor sets them.
        /// </summary>
        public BaseEditContactCollectionViewModel()
        {
        }

        public BaseEditContactCollectionViewModel(EditContactCollectionWindow owner, string col1name, string col2name, string title, string dataTypesString)
        {
            _owner = owner;
            // Cancel is the default, so a dialog closed without the OK command, for example from
            // the title bar, reads as cancelled.
            Result = MessageBoxResult.Cancel;

            Col1Name = col1name;
            Col2Name = col2name;
            Title = title;
            _dataTypesString = dataTypesString;
        }
    }

    public partial class EditContactCollectionViewModel<T> : BaseEditContactCollectionViewModel, IDisposable where T : BaseContactData, new()
    {
        bool _isReadOnly;
        ObservableCollection<T> _dataItems;
        T _selectedDataItem;

        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                _isReadOnly = value;
                RaisePropertyChanged("IsReadOnly");
            }
        }

        public ObservableCollection<T> DataItems
        {
            get
            {
                return _dataItems;
            }
            set
            {
                _dataItems = value;
                RaisePropertyChanged("DataItems");
            }
        }

        public T SelectedDataItem
        {
            get
            {
                return _selectedDataItem;
            }
            set
            {
                _selectedDataItem = value;
                RaisePropertyChanged("SelectedDataItem");
                // The edit command is available only while a selection exists, so its state is
                // re-evaluated here; this requires EditItemCommand to exist already.
                EditItemCommand.RaiseCanExecuteChanged();
            }
        }

        #region OkCommand
        public DelegateCommand OkCommand { get; set; }
        private void onOkCommand(object data)
        {
            Result = MessageBoxResult.OK;
            _owner.Close();
        }

        private bool canOkCommand(object data)
        {
            return true;
        }
        #endregion
        #region CancelCommand
        public DelegateCommand CancelCommand { get; set; }
        private void onCancelCommand(object data)
        {
            Result = MessageBoxResult.Cancel;
            _owner.Close();
        }

        private bool canCancelCommand(object data)
        {
            return true;
        }
        #endregion

        #region AddItemCommand
        public DelegateCommand AddItemCommand { get; set; }
        private void onAddItemCommand(object data)
        {
            EditContactItemWindow win = new EditContactItemWindow();
            win.Owner = _owner;
            // The type list is split on commas with empty entries dropped, so "A,,B," yields the
            // two choices A and B. The item dialog starts with an empty value and no type
            // selected.
            EditContactItemViewModel viewmodel = new EditContactItemViewModel(win, "Новая запись", Col1Name, Col2Name, _dataTypesString.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries));
            win.ViewModel = viewmodel;

            win.ShowDialog();

            // Closing the item dialog any way other than its OK command leaves the list unchanged.
            if (viewmodel.Result != MessageBoxResult.OK)
                return;

            // The new item goes into DataItems only, and the caller's collection is untouched
            // until the caller copies the items back. Selecting the new item also enables the edit
            // command.
            T newData = new T();
            newData.Value = viewmodel.Value;
            newData.DataType = viewmodel.SelectedText;
            DataItems.Add(newData);
            SelectedDataItem = newData;
        }

        private bool canAddItemCommand(object data)
        {
            return true;
        }
        #endregion
        #region EditItemCommand
        public DelegateCommand EditItemCommand { get; set; }

        private bool canEditItemCommand(object data)
        {
            return SelectedDataItem != null;
        }
        #endregion
        #region RemoveItemCommand
        public DelegateCommand RemoveItemCommand { get; set; }
        #endregion

        #region IDisposable Members

        bool _isDisposed = false;

        #endregion

        /// <summary>
        /// Items are copied into a fresh ObservableCollection, so adds and removals in the dialog
        /// do not reach the caller's collection, though the item objects themselves are shared. A
        /// null dataItems gives an empty list.
        /// </summary>
        public EditContactCollectionViewModel(EditContactCollectionWindow owner, IEnumerable<T> dataItems, string col1name, string col2name, string title, string dataTypesString, bool isReadOnly)
            : base(owner, col1name, col2name, title, dataTypesString)
        {
            IsReadOnly = isReadOnly;

            this.DataItems = new ObservableCollection<T>();
            if (dataItems != null)
            {
                foreach (T item in dataItems)
                    DataItems.Add(item);
            }

            // The commands are created after DataItems is filled. Nothing before this point may
            // set SelectedDataItem, because its setter calls EditItemCommand.
            OkCommand = new DelegateCommand(onOkCommand, canOkCommand);
            CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);
            AddItemCommand = new DelegateCommand(onAddItemCommand, canAddItemCommand);
            EditItemCommand = new DelegateCommand(onEditItemCommand, canEditItemCommand);
            RemoveItemCommand = new DelegateCommand(onRemoveItemCommand, canRemoveItemCommand);
        }

        #region IDisposable Members
        /// <summary>
        /// A second call throws InvalidOperationException, so each caller must dispose exactly
        /// once. Setting DataItems to null raises a property change, so bound controls drop the
        /// list.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                throw new InvalidOperationException("Alredy disposed");

            if (DataItems != null)
            {
                DataItems.Clear();
                DataItems = null;
            }

            _isDisposed = true;
        }
        #endregion
    }

    /// <summary>
    /// Interaction logic for EditContactCollectionWindow.xaml
    /// </summary>
    public partial class EditContactCollectionWindow : Window
    {
        public BaseEditContactCollectionViewModel ViewModel
        {
            get
            {
                // Returns null when the DataContext is not a BaseEditContactCollectionViewModel.
                return this.DataContext as BaseEditContactCollectionViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }

        public EditContactCollectionWindow()
        {
            InitializeComponent();
        }
    }
}
