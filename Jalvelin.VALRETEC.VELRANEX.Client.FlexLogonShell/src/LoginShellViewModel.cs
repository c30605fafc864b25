/*
 * Backs the sign-in screen: on creation it asks the user manager to load the users and reports a
 * load failure in Message. The login command looks the typed name up, compares the stored
 * password, and only on a match marks the user authenticated, makes it the current user and tells
 * the shell manager to load the next shell.
 */
using System.Windows.Input;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexLogonShell
{
    /// <summary>
    /// Checks a name and password against the users loaded from the frame; on success the user
    /// becomes the authenticated current user and the next shell loads.
    /// </summary>
    public class LoginShellViewModel : NotifyPropertyChangedBase
    {
        private ICommand _loginCommand;
        private string _userName = "";
        private string _message = "";

        public LoginShellViewModel()
        {
            // Subscribing before LoadUsers is called means a result raised during the call itself
            // is not missed.
            UserProfileManager.Instance.OnLoadUsersEvent += OnLoadUsers;
            UserProfileManager.Instance.LoadUsers();
        }

        public IShellManagement ShellManager
        {
            get { return ShellManagerRetriever.ShellManager; }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                if (value != _userName)
                {
                    _userName = value;
                    NotifyPropertyChanged("UserName");
                }
            }
        }

        public string Password { get; set; }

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

        private void OnLoadUsers(bool result)
        {
            // The handler removes itself, so it reacts to one load result only.
            UserProfileManager.Instance.OnLoadUsersEvent -= OnLoadUsers;
            if (!result)
            {
                Message = "The users could not be loaded from the frame.";
            }
        }

        public bool Login()
        {
            // A null name or password is compared as an empty string; the name goes to GetUser as
            // typed, and the password must match the stored one exactly.
            UserProfile user = UserProfileManager.Instance.GetUser(UserName ?? "");
            if (user == null)
            {
                Message = "Unknown user name.";
                return false;
            }
            if (user.Password != (Password ?? ""))
            {
                Message = "Wrong password.";
                return false;
            }
            // Cleared so an error from an earlier attempt does not stay shown after a successful
            // login.
            Message = "";
            user.IsAuthenticated = true;
            CurrentUserRetriever.Instance.CurrentUser.Profile = user;
            return true;
        }

        #region Login Command
        public ICommand LoginCommand
        {
            get
            {
                // Created on first read and reused afterwards, so bindings see one command
                // instance.
                if (_loginCommand == null)
                    _loginCommand = new DelegateCommand<object>(LoginCommandHandler);
                return _loginCommand;
            }
        }

        private void LoginCommandHandler(object parameter)
        {
            if (Login())
            {
                ShellManager.LoadNextShellContent();
            }
        }
        #endregion
    }
}
