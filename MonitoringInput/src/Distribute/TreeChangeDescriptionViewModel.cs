/*
 * Dialog state that shows XML text next to a box for the user's description of a tree change. OK
 * is enabled only when the description has non-whitespace content, and it sets Result to OK.
 * Cancel sets Result to Cancel.
 */
#region

using System;
using System.Windows;
using Shared.Base;
using Shared.Command;

#endregion

namespace MonitoringInput.Distribute
{
    public class TreeChangeDescriptionViewModel : BasePropertyChanged
    {
        private TreeChangeDescriptionWindow _owner;

        #region Свойства
        public string _xmlText;

        public string XmlText
        {
            get { return _xmlText; }
            set
            {
                _xmlText = value;
                RaisePropertyChanged("XmlText");
            }
        }

        string _userText;

        public string UserText
        {
            get { return _userText; }
            set
            {
                _userText = value;
                RaisePropertyChanged("UserText");
                // OkCommand must exist before this setter runs; the constructor creates it first.
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        public MessageBoxResult Result { get; private set; }
        public DelegateCommand OkCommand { get; set; }

        private void onOkCommand(object data)
        {
            
            Result = MessageBoxResult.OK;
            _owner.Close();
        }

        private bool canOkCommand(object data)
        {
            // Null, empty or blank text disables OK; for example, three spaces trim to length zero
            // and give false.
            if (string.IsNullOrEmpty(UserText))
                return false;
            return UserText.Trim().Length > 0;
        }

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

        #region Конструктор

        public TreeChangeDescriptionViewModel(TreeChangeDescriptionWindow owner, string xmlText)
        {
            OkCommand = new DelegateCommand(onOkCommand, canOkCommand);
            CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);
            Result = MessageBoxResult.Cancel;
            _owner = owner;
            XmlText = xmlText;
            // Focus is queued on the window's dispatcher so that it runs after the constructor
            // returns, not while the view model is still being built.
            _owner.Dispatcher.BeginInvoke(new Action(()=>
            {
                _owner.tbUserText.Focus();
            }));
        }
        #endregion
    }
}
