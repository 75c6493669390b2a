/*
 * Implements ICommand by handing work to callbacks supplied by the caller. The constructors store
 * an execute action and an optional can-execute predicate, and Execute and CanExecute pass the
 * command parameter to them. The shared base class owns the CanExecuteChanged event. With no
 * predicate the command is always enabled. Enablement is re-queried only when code calls
 * RaiseCanExecuteChanged, so a view model must call it after changing any state its predicate
 * reads.
 */
using System;
using System.Windows.Input;

namespace Shared.Command
{
    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action<object> _executeAction;
        private readonly Func<object, bool> _canExecuteFunc;

        /// <summary>
        /// Parameterless callbacks are wrapped in lambdas that discard the command parameter, so
        /// both constructors fill the same stored delegate types.
        /// </summary>
        public DelegateCommand(Action executeAction, Func<bool> canExecuteFunc = null)
        {
            _executeAction = x => executeAction();
            if (canExecuteFunc != null)
                _canExecuteFunc = x => canExecuteFunc();
        }

        public DelegateCommand(Action<object> onExecute, Func<object, bool> canExecute = null)
        {
            _executeAction = onExecute;
            _canExecuteFunc = canExecute;
        }


        public override void Execute(object parameter)
        {
            if (_executeAction != null)
                _executeAction(parameter);
        }

        public override bool CanExecute(object parameter)
        {
            return _canExecuteFunc == null || _canExecuteFunc(parameter);
        }
    }


    public abstract class DelegateCommandBase : ICommand
    {
        public abstract void Execute(object parameter);
        public abstract bool CanExecute(object parameter);

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            // Copying the event to a local means the null check and the call use the same
            // delegate, even if a handler unsubscribes in between.
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _executeAction;
        private readonly Func<T, bool> _canExecuteFunc;

        public DelegateCommand(Action<T> executeAction, Func<T, bool> canExecuteFunc = null)
        {
            _executeAction = executeAction;
            _canExecuteFunc = canExecuteFunc;
        }

        public override void Execute(object parameter)
        {
            if (_executeAction != null)
                _executeAction((T)parameter);
        }

        /// <summary>
        /// The parameter is cast to T, so it must be a T (or null when T is a reference type); any
        /// other value makes the cast throw.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return _canExecuteFunc == null || _canExecuteFunc((T)parameter);
        }
    }
}
