/*
 * View model for a one-line text prompt, holding the title and the entered text. OK sets IsOk and
 * closes the owning window; Cancel clears the text, resets IsOk and closes it. The window given to
 * the constructor is kept so that both commands can close it and so that focus can move to its
 * text box.
 */
namespace MonitoringInput.Dialogs {
    #region Using Directives

    using System;
    using System.Windows;
    using Shared.Command;
    using Shared.Base;

    #endregion

    public class InputTextViewModel : BasePropertyChanged {

        #region Members
        
        private InputTextWindow _owner;

        #endregion

        #region Properties

        private string _text;
        public string Text {
            get { return _text; }
            set { 
                _text = value;
                RaisePropertyChanged("Text");
                // OK is enabled by whether Text is non-null, so each change has to re-evaluate it.
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        private string _title;
        public string Title {
            get { return _title; }
            set { 
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        public bool IsOk { get; private set; }

        public DelegateCommand OkCommand { get; set; }

        private void onOkCommand(object data) {
            this.IsOk = true;
            _owner.Close();
        }

        private bool canOkCommand(object data) {
            // Any non-null text enables OK, including an empty string.
            return Text != null;
        }

        public DelegateCommand CancelCommand { get; set; }

        private void onCancelCommand(object data) {
            // Clearing Text lets the caller read null as "no input".
            this.Text = null;
            this.IsOk = false;
            _owner.Close();
        }

        private bool canCancelCommand(object data) {
            return true;
        }
        #endregion

        #region Constructors

        public InputTextViewModel(InputTextWindow owner) {
            _owner = owner;
            this.OkCommand = new DelegateCommand(this.onOkCommand, this.canOkCommand);
            this.CancelCommand = new DelegateCommand(this.onCancelCommand, this.canCancelCommand);

            this.IsOk = false;
            // Focus is queued on the window's dispatcher because the view model is built before
            // the window is shown.
            _owner.Dispatcher.BeginInvoke(new Action(() => {
                _owner.tbText.Focus();
            }));
        }
        #endregion
    }
}
