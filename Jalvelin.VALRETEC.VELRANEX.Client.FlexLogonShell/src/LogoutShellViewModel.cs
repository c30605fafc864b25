/*
 * Backs the logout screen. Constructing it starts a logout through the shared authenticator, and
 * its login command asks the shared shell manager to load the next shell content. The message is
 * set before the logout begins. The completion handler only unsubscribes itself, so the view model
 * keeps no record of whether logout finished.
 */
using System.Windows.Input;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexLogonShell
{
    public class LogoutShellViewModel : NotifyPropertyChangedBase
    {
        private ICommand _loginCommand;
        private string _message = "";

        public LogoutShellViewModel()
        {
            BeginLogout();
        }

        public ICurrentUser CurrentUser
        {
            get { return CurrentUserRetriever.Instance.CurrentUser; }
        }

        public IAuthenticator Authenticator
        {
            get { return AuthenticatorRetriever.Authenticator; }
        }

        public IShellManagement ShellManager
        {
            get { return ShellManagerRetriever.ShellManager; }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                if (value != _message)
                {
                    _message = value;
                    NotifyPropertyChanged("Message");
                }
            }
        }

        private void BeginLogout()
        {
            Message = string.Format("You have successfully logged out.");
            // Subscribing before BeginLogout means a completion raised during that call is still
            // caught.
            Authenticator.OnLogoutCompleteEvent += OnLogoutComplete;
            Authenticator.BeginLogout();
        }

        private void OnLogoutComplete()
        {
            // Removing the handler stops the authenticator from holding a reference to this view
            // model after logout.
            Authenticator.OnLogoutCompleteEvent -= OnLogoutComplete;
        }

        #region Login Command
        public ICommand LoginCommand
        {
            get
            {
                // The command is created on first access and reused, so every binding gets the
                // same instance.
                if (_loginCommand == null)
                    _loginCommand = new DelegateCommand<object>(LoginCommandHandler);
                return _loginCommand;
            }
        }
        private void LoginCommandHandler(object parameter)
        {
            // The manager cycles LoginShell, FlexShell, LogoutShell, so from the logout screen
            // this normally brings up the login shell.
            if (ShellManager != null) ShellManager.LoadNextShellContent();
        }
        #endregion

    }
}
