/*
 * Drives the dialog that shows or edits one organisation member together with its phone and email
 * lists. OrgItemViewModel either receives an existing OrgMember with a read-only flag or creates a
 * new OrgMember. Its OK and Cancel commands set Result and close the owner window, and Cancel also
 * disposes the member. The phone and email commands each open an EditContactCollectionWindow over
 * the member's collection, and only on OK do they replace that collection with clones of the
 * edited items. Dispose may be called only once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Shared.Command;
using Converter.Data;
using Shared.Base;

namespace MonitoringInput.OrgStructure
{
    public class OrgItemViewModel : BasePropertyChanged, IDisposable
    {
        OrgItemWindow _owner;

        bool _isReadOnly;
        OrgMember _orgMember;
        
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

        public OrgMember OrgMember
        {
            get 
            { 
                return _orgMember; 
            }
            set
            {
                // A non-null member gets OrgMember_PropertyChanged attached; Dispose detaches it
                // from whichever member is current at that time.
                _orgMember = value;
                RaisePropertyChanged("OrgMember");

                if (OrgMember != null)
                {
                    OrgMember.PropertyChanged += new PropertyChangedEventHandler(OrgMember_PropertyChanged);
                }
            }
        }

        void OrgMember_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public MessageBoxResult Result { get; private set; }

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
            // The member is disposed before the window closes, so a cancelled dialog leaves
            // OrgMember disposed, including a member the caller passed in.
            OrgMember.Dispose();
            _owner.Close();
        }

        private bool canCancelCommand(object data)
        {
            return true;
        }
        #endregion

        #region EditPhonesCommand
        public DelegateCommand EditPhonesCommand { get; set; }
        private void onEditPhonesCommand(object data)
        {
            EditContactCollectionWindow win = new EditContactCollectionWindow();
            win.Owner = _owner;
            // The dialog receives the member's phones, column headers, title, the allowed types
            // from ConfigHelper.PhoneTypes and the read-only flag. Because it copies the
            // collection, adds and removals made while it is open do not reach OrgMember.
            EditContactCollectionViewModel<Phone> viewmodel = new EditContactCollectionViewModel<Phone>(win, 
                OrgMember.PhoneCollection, 
                "Номер телефона", 
                "Тип", 
                "Редактирование списка телефонных номеров", 
                ConfigHelper.PhoneTypes, 
                IsReadOnly);
            win.ViewModel = viewmodel;

            win.ShowDialog();

            // On cancel the member's phones keep their previous contents, but the sub-dialog's
            // view model is still disposed.
            if (viewmodel.Result != MessageBoxResult.OK)
            {
                viewmodel.Dispose();
                return;
            }

            // Clearing first does not empty the source, because DataItems is the dialog's own
            // collection and not PhoneCollection. Each item is cloned, so two numbers left in the
            // dialog become exactly two new Phone objects in PhoneCollection.
            OrgMember.PhoneCollection.Clear();
            if (viewmodel.DataItems != null)
            {
                foreach (Phone item in viewmodel.DataItems)
                    OrgMember.PhoneCollection.Add(item.Clone() as Phone);
            }

            // Each path through this method disposes the sub-dialog's view model exactly once,
            // since a second Dispose would throw.
            viewmodel.Dispose();
        }

        private bool canEditPhonesCommand(object data)
        {
            return true;
        }
        #endregion
        #region EditEmailsCommand
        public DelegateCommand EditEmailsCommand { get; set; }
        private void onEditEmailsCommand(object data)
        {
            EditContactCollectionWindow win = new EditContactCollectionWindow();
            win.Owner = _owner;
            // Same flow as the phone editor, but using the member's emails and
            // ConfigHelper.EmailTypes.
            EditContactCollectionViewModel<Email> viewmodel = new EditContactCollectionViewModel<Email>(win, 
                OrgMember.EmailCollection,
                "Адрес электронной почты", 
                "Тип", 
                "Редактирование списка электронных почтовых адресов", 
                ConfigHelper.EmailTypes,
                IsReadOnly);
            win.ViewModel = viewmodel;

            win.ShowDialog();

            if (viewmodel.Result != MessageBoxResult.OK)
            {
                viewmodel.Dispose();
                return;
            }

            // Replaced only on OK: each email left in the dialog is cloned into the emptied
            // EmailCollection.
            OrgMember.EmailCollection.Clear();
            if (viewmodel.DataItems != null)
            {
                foreach (Email item in viewmodel.DataItems)
                    OrgMember.EmailCollection.Add(item.Clone() as Email);
            }

            viewmodel.Dispose();
        }

        private bool canEditEmailsCommand(object data)
        {
            return true;
        }
        #endregion
                
        /// <summary>
        /// Shared by both constructors. It sets the owner, makes Cancel the default Result so
        /// closing without OK counts as cancelled, and creates all four commands.
        /// </summary>
        void init(OrgItemWindow owner)
        {
            _owner = owner;
            Result = MessageBoxResult.Cancel;

            OkCommand = new DelegateCommand(onOkCommand, canOkCommand);
            CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);
            EditPhonesCommand = new DelegateCommand(onEditPhonesCommand, canEditPhonesCommand);
            EditEmailsCommand = new DelegateCommand(onEditEmailsCommand, canEditEmailsCommand);
        }

        #region IDisposable Members

        bool _isDisposed = false;

        #endregion

        /// <summary>
        /// Creates a blank member for a new entry; IsReadOnly stays false.
        /// </summary>
        public OrgItemViewModel(OrgItemWindow owner)
        {
            init(owner);
            OrgMember = new OrgMember();
        }

        /// <summary>
        /// Wraps a member passed in by the caller, which is changed in place: its phone and email
        /// collections are replaced whenever a sub-dialog returns OK.
        /// </summary>
        public OrgItemViewModel(OrgItemWindow owner, OrgMember orgMember, bool isReadOnly)
        {
            IsReadOnly = isReadOnly;
            init(owner);
            OrgMember = orgMember;
        }

        #region IDisposable Members
        /// <summary>
        /// A second call throws InvalidOperationException. Only the PropertyChanged handler is
        /// detached; unlike the Cancel command, this does not dispose the member.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                throw new InvalidOperationException("Alredy disposed");

            if (OrgMember != null)
            {
                OrgMember.PropertyChanged -= new PropertyChangedEventHandler(OrgMember_PropertyChanged);
            }

            _isDisposed = true;
        }
        #endregion
    }
    
    /// <summary>
    /// Interaction logic for OrgItemWindow.xaml
    /// </summary>
    public partial class OrgItemWindow : Window
    {
        public OrgItemViewModel ViewModel
        {
            get 
            { 
                return this.DataContext as OrgItemViewModel; 
            }
            set
            {
                this.DataContext = value;
            }
        }

        public OrgItemWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focuses the full-name box and then selects its text, so typing replaces the current
            // name.
            this.Dispatcher.Invoke(
                new Action(() =>
                {
                    tbFullName.Focus();
                    tbFullName.SelectAll();
                }));
        }
    }
}
