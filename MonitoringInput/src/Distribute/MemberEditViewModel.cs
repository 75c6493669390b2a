/*
 * Edit form state for adding or changing a distribution member. It lists the application levels
 * the caller does not exclude, fills fields from an existing member or defaults a new one, and
 * enables OK only when name, code and level are all set. Result stays Cancel unless OK is pressed,
 * so the caller reads it after the window closes to decide whether to apply the fields.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using MonitoringInput;
using MonitoringInput.Distribute;
using MonitoringInput.Wrappers;
using Shared.Base;
using Shared.Command;
#endregion

namespace MonitoringInput.Distribute
{
    public class MemberEditViewModel : BasePropertyChanged, IDisposable
    {
        #region Свойства
        private MemberEditWindow _owner;
        private ObservableCollection<AppLevelWrapper> _appLevelWrappers;

        public ObservableCollection<AppLevelWrapper> AppLevelWrappers
        {
            get { return _appLevelWrappers; }
            set
            {
                _appLevelWrappers = value;
                RaisePropertyChanged("AppLevelWrappers");
            }
        }

        private AppLevelWrapper _selectedAppLevelWrapper;

        public AppLevelWrapper SelectedAppLevelWrapper
        {
            get { return _selectedAppLevelWrapper; }
            set
            {
                _selectedAppLevelWrapper = value;
                RaisePropertyChanged("SelectedAppLevelWrapper");
                // Re-evaluates OK, since the level is one of its three required inputs; this
                // setter runs from the constructor, so OkCommand must already exist.
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set 
            {
                if (_name == value)
                    return;
                _name = value;
                RaisePropertyChanged("Name");
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        private string _code;

        public string Code
        {
            get { return _code; }
            set
            {
                _code = value;
                RaisePropertyChanged("Code");
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        private bool _isTransit;

        public bool IsTransit
        {
            get { return _isTransit; }
            set
            {
                _isTransit = value;
                RaisePropertyChanged("IsTransit");
            }
        }

        private bool _isTransitVisible;

        public bool IsTransitVisible
        {
            get { return _isTransitVisible; }
            set
            {
                _isTransitVisible = value;
                RaisePropertyChanged("IsTransitVisible");
            }
        }

        /// <summary>
        /// Возможность редактировать вышестоящие уровни
        /// </summary>
        private bool _canChangeSubtree;

        public bool CanChangeSubtree
        {
            get { return _canChangeSubtree; }
            set
            {
                _canChangeSubtree = value;
                RaisePropertyChanged("CanChangeSubtree");
            }
        }

        private Guid _id;

        public Guid Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        private Member _member;

        public Member Member
        {
            get { return _member; }
            set
            {
                _member = value;
                RaisePropertyChanged("Member");
            }
        }

        private string _comment;

        public string Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
                RaisePropertyChanged("Comment");
            }
        }

        private string _codePrefix;

        public string CodePrefix
        {
            get { return _codePrefix; }
            set
            {
                _codePrefix = value;
                // Also notifies IsVisibleCodePrefix, which is derived from this value and has no
                // setter of its own.
                RaisePropertyChanged("CodePrefix", "IsVisibleCodePrefix");
            }
        }

        public bool IsVisibleCodePrefix
        {
            get
            {
                return !string.IsNullOrEmpty(CodePrefix);
            }
        }

        /// <summary>
        /// Starts as Cancel; only the OK command changes it, so closing the window by any other
        /// route leaves Cancel.
        /// </summary>
        public MessageBoxResult Result { get; private set; }
        public DelegateCommand OkCommand { get; set; }

        private void onOkCommand(object data)
        {
            Result = MessageBoxResult.OK;
            _owner.Close();
        }

        private bool canOkCommand(object data)
        {
            // OK needs a non-empty Name, a non-empty Code and a chosen level; whitespace-only text
            // still counts as filled.
            return !string.IsNullOrEmpty(Name) && SelectedAppLevelWrapper != null && !string.IsNullOrEmpty(Code);
        }

        public DelegateCommand CancelCommand { get; set; }

        private void onCancelCommand(object data)
        {
            _owner.Close();
        }

        private bool canCancelCommand(object data)
        {
            return true;
        }
        #endregion

        #region Конструктор

        /// <summary>
        /// The owner must have run InitializeComponent already, because tbName is read here.
        /// exceptAppLevels must not be null and must leave at least one level, otherwise First
        /// throws for a new member.
        /// </summary>
        public MemberEditViewModel(MemberEditWindow owner, Member member, AppLevelEnum[] exceptAppLevels,
            bool isSelectNameOnStrart = false, bool isTransitVisible = false, bool сanChangeSubtree = false, string codePrefix = null)
        {
            // The commands are created first because the Name, Code and level setters called below
            // raise OkCommand's can-execute change.
            OkCommand = new DelegateCommand(onOkCommand, canOkCommand);
            CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);
            Result = MessageBoxResult.Cancel;
            _owner = owner;
            Member = member;
            SelectedAppLevelWrapper = null;
            IsTransitVisible = isTransitVisible;
            CanChangeSubtree = сanChangeSubtree;
            AppLevelWrappers = new ObservableCollection<AppLevelWrapper>();
            // Levels are listed as Top, Middle, Down, so a new member defaults to the
            // highest level that is not excluded.
            if (!exceptAppLevels.Contains(AppLevelEnum.Top))
                AppLevelWrappers.Add(new AppLevelWrapper(AppLevelEnum.Top, "Федеральный уровень"));
            if (!exceptAppLevels.Contains(AppLevelEnum.Middle))
                AppLevelWrappers.Add(new AppLevelWrapper(AppLevelEnum.Middle, "Промежуточный уровень"));
            if (!exceptAppLevels.Contains(AppLevelEnum.Down))
                AppLevelWrappers.Add(new AppLevelWrapper(AppLevelEnum.Down, "Первичный уровень"));
            if (Member != null)
            {
                // Member.Id must be a string in Guid format, otherwise the Guid constructor
                // throws.
                Id = new Guid(Member.Id);
                Name = Member.Name;
                IsTransit = member.IsTransit;

                // The text box is filled directly so the selection set at the end of the
                // constructor can use the name's length.
                _owner.tbName.Text = Name;
                // The stored code is split into the editable Code and a read-only CodePrefix that
                // is shown only when non-empty.
                MemberCodePrefixInfo info = Member.GetCodePrefixInfo(Member);
                Code = info.Code;
                CodePrefix = info.CodePrefix;
                
                // If the member's level is among the excluded ones, no level is selected and OK
                // stays disabled until the user picks one.
                SelectedAppLevelWrapper = AppLevelWrappers.FirstOrDefault(a => a.AppLevel == Member.AppLevel);
                Comment = member.Comment;
            }
            else
            {
                SelectedAppLevelWrapper = AppLevelWrappers.First();
                // A new member takes the caller's prefix, which may be null and then hides the
                // prefix.
                CodePrefix = codePrefix;
            }
            if (isSelectNameOnStrart)
            {
                // Selecting the entire name lets the user overwrite it by typing straight away.
                _owner.tbName.Focus();
                _owner.tbName.SelectionStart = 0;
                _owner.tbName.SelectionLength = _owner.tbName.Text.Length;
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {

        }
        #endregion
    }
}
