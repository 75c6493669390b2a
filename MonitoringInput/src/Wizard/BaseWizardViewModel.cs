/*
 * Drives a paged dialog inside a WPF window. A derived class fills _controls with the page
 * controls and sets CurrentControl, and Next and Prev then move to the neighbouring entry of that
 * list by its index. Setting CurrentControl notifies the view, runs the currentControl_changed
 * hook and re-raises CanExecuteChanged on both navigation commands, so the buttons follow the
 * page. Cancel asks for confirmation before closing the owning window. Navigation and its checks
 * read _controls, so the list must be filled before any of them runs.
 */
using Converter;
using Converter.Data;
using Shared.Base;
using Shared.Command;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows.Controls;
using System.Windows.Markup;

namespace MonitoringInput.Wizard
{
    public abstract class BaseWizardViewModel<TWindow> : BasePropertyChanged where TWindow : System.Windows.Window
    {
        protected TWindow _owner;

        public BaseWizardViewModel(TWindow owner)
        {
            _owner = owner;

            NextCommand = new DelegateCommand(onNextCommand, canNextCommand);
            PrevCommand = new DelegateCommand(onPrevCommand, canPrevCommand);
            // The commands are built here, before any derived constructor body runs, so a derived
            // class can raise their CanExecuteChanged from its own setup.
            CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);            
        }
     
        protected bool _isPrevVisible;
        public bool IsPrevVisible
        {
            get
            {
                return _isPrevVisible;
            }
            set
            {
                _isPrevVisible = value;
                RaisePropertyChanged("IsPrevVisible");
            }
        }

        protected bool _isNextVisible;
        public bool IsNextVisible
        {
            get
            {
                return _isNextVisible;
            }
            set
            {
                _isNextVisible = value;
                RaisePropertyChanged("IsNextVisible");
            }
        }

        protected UserControl _currentControl;
        public UserControl CurrentControl
        {
            get
            {
                return _currentControl;
            }
            set
            {
                _currentControl = value;
                RaisePropertyChanged("CurrentControl");
                // The hook runs after the notification but before the commands are re-queried, so
                // an override can react to the new page first.
                currentControl_changed();
                PrevCommand.RaiseCanExecuteChanged();
                NextCommand.RaiseCanExecuteChanged();

            }
        }

        protected virtual void currentControl_changed()
        {
            
        }

        public System.Windows.MessageBoxResult DialogResult { get; set; }
        
        protected List<UserControl> _controls;

        
        public DelegateCommand NextCommand { get; set; }
        protected virtual void onNextCommand(object data)
        {
            // If CurrentControl is not in the list, IndexOf gives -1 and Next jumps to the first
            // page.
            var i = _controls.IndexOf(CurrentControl);
            CurrentControl = _controls[i + 1];
        }
        protected virtual bool canNextCommand(object data)
        {
            var i = _controls.IndexOf(CurrentControl);
            // True on every page except the last: with three pages, index 1 gives 1 < 2, while
            // index 2 gives false.
            return i < _controls.Count - 1;
        }

        public DelegateCommand PrevCommand { get; set; }
        protected virtual void onPrevCommand(object data)
        {
            var i = _controls.IndexOf(CurrentControl);
            CurrentControl = _controls[i - 1];
        }
        protected virtual bool canPrevCommand(object data)
        {
            var i = _controls.IndexOf(CurrentControl);
            return i > 0;
        }

        public DelegateCommand CancelCommand { get; set; }
        protected virtual void onCancelCommand(object data)
        {
            // DialogResult becomes No before the question is asked, so it stays No whether or not
            // the user confirms; the window closes only on Yes.
            DialogResult = System.Windows.MessageBoxResult.No;
            var r = System.Windows.MessageBox.Show("Вы уверены, что хотите закрыть окно ввода данных?", "Мониторинг", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No);
            if (r == System.Windows.MessageBoxResult.No) return;
            _owner.Close();
        }
        protected virtual bool canCancelCommand(object data)
        {
            return true;
        }

    }
}
