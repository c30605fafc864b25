/*
 * An ICommand that can never run: CanExecute always returns false, Execute does nothing, and
 * CanExecuteChanged is never raised.
 */
using System.Windows.Input;
using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    class DummyCommandHandler : ICommand
    {
        #region ICommand Members

        public bool CanExecute(object parameter) { return false; }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter) { }

        #endregion
    }
}
