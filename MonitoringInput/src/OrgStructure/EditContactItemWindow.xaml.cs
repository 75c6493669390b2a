/*
 * Provides a modal dialog for entering or changing one contact entry: a free-text value and a type
 * chosen from a supplied list. EditContactItemViewModel holds the texts, the type choices and the
 * result. Its OK and Cancel commands set Result and close the owner window, and when Result is OK
 * the caller then reads Value and SelectedText. EditContactItemWindow exposes the view model
 * through its DataContext. Once loaded, it selects the value box's contents and focuses the box,
 * so typing replaces the text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Shared.Base;
using Shared.Command;

namespace MonitoringInput.OrgStructure
{
    public class EditContactItemViewModel : BasePropertyChanged
    {
        EditContactItemWindow _owner;

        string _col1Name;
        string _col2Name;
        string _title;
        ObservableCollection<string> _dataTypeCollection;
        string _value;
        string _selectedText;

        /// <summary>
        /// The private setter means only the OK and Cancel commands change it after the constructor
        /// sets Cancel.
        /// </summary>
        public MessageBoxResult Result { get; private set; }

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

        public ObservableCollection<string> DataTypeCollection
        {
            get
            {
                return _dataTypeCollection;
            }
            set
            {
                _dataTypeCollection = value;
                RaisePropertyChanged("DataTypeCollection");
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        /// <summary>
        /// Type label for the entry. It stays null unless the longer constructor sets it or
        /// something later assigns it.
        /// </summary>
        public string SelectedText
        {
            get
            {
                return _selectedText;
            }
            set
            {
                _selectedText = value;
                RaisePropertyChanged("SelectedText");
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
        
        /// <summary>
        /// Chains to the shorter constructor first and then fills in the current value and type, so
        /// this overload opens the dialog on an existing entry.
        /// </summary>
        public EditContactItemViewModel(EditContactItemWindow owner, string title, string col1Name, string col2name, IEnumerable<string> dataTypeCollection, string value, string dataType)
            : this(owner, title, col1Name, col2name, dataTypeCollection)
        {
            Value = value;
            SelectedText = dataType;
        }

        /// <summary>
        /// Value and SelectedText start null, as when adding a new entry. Result begins as Cancel,
        /// so closing the window other than by the OK command counts as cancelled.
        /// </summary>
        public EditContactItemViewModel(EditContactItemWindow owner, string title, string col1Name, string col2name, IEnumerable<string> dataTypeCollection)
        {
            _owner = owner;
            Result = MessageBoxResult.Cancel;

            Title = title;
            Col1Name = col1Name;
            Col2Name = col2name;
            // The type choices are copied into a new collection; a null sequence gives an empty
            // list.
            DataTypeCollection = new ObservableCollection<string>();

            if (dataTypeCollection != null)
            {
                foreach (string item in dataTypeCollection)
                    DataTypeCollection.Add(item);
            }

            OkCommand = new DelegateCommand(onOkCommand, canOkCommand);
            CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);
        }
    }

    /// <summary>
    /// Interaction logic for EditContactItemWindow.xaml
    /// </summary>
    public partial class EditContactItemWindow : Window
    {
        /// <summary>
        /// Returns null from the getter when the DataContext is not an EditContactItemViewModel.
        /// </summary>
        public EditContactItemViewModel ViewModel
        {
            get
            {
                return this.DataContext as EditContactItemViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }

        public EditContactItemWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Selects the whole value text before giving the box focus, so the first keystroke
            // replaces an existing value instead of appending to it.
            this.Dispatcher.Invoke(
                new Action(() => 
                { 
                    tbValue.SelectAll();
                    tbValue.Focus();
                }));
        }
    }
}
