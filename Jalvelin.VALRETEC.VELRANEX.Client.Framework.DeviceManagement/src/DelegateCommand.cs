/*
 * Wraps an Action<T> as an ICommand whose enablement is a settable flag rather than a predicate.
 * CanExecute ignores its argument and returns IsExecutable, and the explicit ICommand members turn
 * the object argument into T before calling the typed methods.
 */
using System;
using System.Windows.Input;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> executeMethod = null;
        private bool _isExecutable;

        public bool IsExecutable
        {
            get { return _isExecutable; }
            // Raises CanExecuteChanged with a null sender only on a real change. The constructor's
            // first set moves the flag from false to true, but no handler can be attached yet.
            set
            {
                if (_isExecutable != value)
                {
                    _isExecutable = value;
                    if (CanExecuteChanged != null)
                        CanExecuteChanged(null, EventArgs.Empty);
                }
            }
        }

        public DelegateCommand(Action<T> executeMethod)
        {
            IsExecutable = true;
            this.executeMethod = executeMethod;
        }
        
        public bool CanExecute(T parameter)
        {
            return IsExecutable;
        }

        public void Execute(T parameter)
        {

            if (this.executeMethod == null)
                return;

            this.executeMethod(parameter);
        }

        #region ICommand Members

        bool ICommand.CanExecute(object parameter)
        {
            if (parameter == null) return IsExecutable;
            return this.CanExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged;

        void ICommand.Execute(object parameter)
        {
            // A null argument runs the action with default(T), for example 0 when T is int. Any
            // other value that is not a T makes the cast throw InvalidCastException.
            if (parameter == null) { this.Execute(default(T)); return; }
            this.Execute((T)parameter);
        }

        #endregion
    }
}
