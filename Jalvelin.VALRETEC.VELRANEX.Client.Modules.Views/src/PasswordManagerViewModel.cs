/*
 * Changes a user's password in two callback steps. Choosing a user name shows the change panel.
 * Saving takes the password and confirmation boxes as a two-item array and, when they match,
 * subscribes to the profile manager's load event and reloads users. OnLoadUsers then writes the
 * new password into that user's profile, refreshes the current user's profile and starts a save,
 * whose handler reports the outcome and resets the panel. Each handler unsubscribes itself first,
 * so a save attempt receives at most one load and one save callback.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls;
using GalaSoft.MvvmLight.Command;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    /// <summary>
    /// Passowrd Manager View Model.
    /// </summary>
    public class PasswordManagerViewModel : NotifyPropertyChangedBase
    {
        private string _userName;
        /// <summary>
        /// Kept in fields because the load and save callbacks read them later.
        /// </summary>
        private PasswordBox _passwordBox;
        private PasswordBox _confirmPasswordBox;

        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                NotifyPropertyChanged("UserName");
            }
        }

        bool _saveEnabled = true;
        /// <summary>
        /// SaveEnabled binding property.
        /// </summary>
        public bool SaveEnabled
        {
            get
            {
                return _saveEnabled;
            }
            set
            {
                // Skips the notification when the value is unchanged.
                if (_saveEnabled == value) return;

                _saveEnabled = value;
                NotifyPropertyChanged(SaveEnabledPropertyName);
            }
        }

        /// <summary>
        /// SaveEnabled binding property name.
        /// </summary>
        public const string SaveEnabledPropertyName = "SaveEnabled";

        private Visibility _passwordChangeVisibility;

        /// <summary>
        /// PasswordChangeVisibility binding property.
        /// </summary>
        public Visibility PasswordChangeVisibility
        {
            get
            {
                return _passwordChangeVisibility;
            }
            set
            {
                _passwordChangeVisibility = value;
                NotifyPropertyChanged("PasswordChangeVisibility");
            }
        }

        /// <summary>
        /// Creates a new instance of PasswordManager Model.
        /// </summary>
        public PasswordManagerViewModel()
        {
            _userName = "";
            // The change panel stays hidden until a user name is chosen.
            _passwordChangeVisibility = Visibility.Collapsed;
        }

        private ICommand _userChangeCommand = null;
        /// <summary>
        /// User name change command.
        /// </summary>
        public ICommand UserChangeCommand
        {
            get
            {
                // Created lazily on first access and reused afterwards.
                if (_userChangeCommand == null)
                {
                    _userChangeCommand = new DelegateCommand<object>(UserChangeCommandHandler);
                }
                return _userChangeCommand;
            }
        }

        private void UserChangeCommandHandler(object obj)
        {
            // A null argument is ignored; a non-string argument sets UserName to null but still
            // shows the panel.
            if (obj == null) return;

            UserName = obj as string;
            PasswordChangeVisibility = Visibility.Visible;
        }

        private RelayCommand<object[]> _savePasswordCommand;

        public RelayCommand<object[]> SavePasswordCommand
        {
            get
            {
                if (_savePasswordCommand == null)
                {
                    _savePasswordCommand = new RelayCommand<object[]>(SavePasswordCommandHandler);
                }
                return _savePasswordCommand;
            }
        }

        private void SavePasswordCommandHandler(object[] obj)
        {
            // Only an array of exactly two items is handled; anything else is ignored without a
            // message.
            if (obj == null || obj.Count() != 2) return;

            _passwordBox = obj[0] as PasswordBox;
            // The first item is the new password and the second is its confirmation.
            _confirmPasswordBox = (PasswordBox)obj[1];
            // On a mismatch, both boxes are cleared and no load is started.
            if (_passwordBox.Password != _confirmPasswordBox.Password)
            {
                FlexMessageBox.Show("Password did not match. Please try again.", "");
                _passwordBox.Clear();
                _confirmPasswordBox.Clear();
            }
            else
            {
                // The handler is subscribed before LoadUsers is called, so a result raised during
                // that call is still received.
                UserProfileManager.Instance.OnLoadUsersEvent += OnLoadUsers;
                UserProfileManager.Instance.LoadUsers();
            }
        }

        /// <summary>
        /// Load users event handler.
        /// </summary>
        public void OnLoadUsers(bool result)
        {
            // Unsubscribing first makes this a one-shot handler for each save attempt.
            UserProfileManager.Instance.OnLoadUsersEvent -= OnLoadUsers;
            if (!result)
            {
                FlexMessageBox.Show("Failed to retrieve user password. Please try again.", "");
                return;
            }

            IUserProfile user = UserProfileManager.Instance.GetUser(UserName);
            // An unknown user name ends the flow with no message and leaves the panel open.
            if (user == null) return;

            // An unchanged password also ends the flow without saving and without a message.
            if (_passwordBox.Password == null || user.Password == _passwordBox.Password) return;

            user.Password = _passwordBox.Password;
            // The current user's profile is fetched again after the reload and marked
            // authenticated before being reassigned; the current user must have a profile here.
            IUserProfile currentProfile = UserProfileManager.Instance.GetUser(CurrentUserRetriever.Instance.CurrentUser.Profile.Name);
            currentProfile.IsAuthenticated = true;
            CurrentUserRetriever.Instance.CurrentUser.Profile = currentProfile;

            // Uses the same subscribe-then-call order as the load step.
            UserProfileManager.Instance.OnSaveUsersEvent += OnSaveUsers;
            UserProfileManager.Instance.SaveUsers();
        }

        /// <summary>
        /// Save user event handler.
        /// </summary>
        public void OnSaveUsers(bool result)
        {
            // One-shot, as in OnLoadUsers; a failure keeps the entered name and boxes, so the user
            // can retry.
            UserProfileManager.Instance.OnSaveUsersEvent -= OnSaveUsers;
            if (!result)
            {
                FlexMessageBox.Show("Failed to save password. Please try again.", "");
                return;
            }

            FlexMessageBox.Show("User password has been changed successfully.", "");

            if (_passwordBox != null) _passwordBox.Clear();
            if (_confirmPasswordBox != null) _confirmPasswordBox.Clear();

            // On success the form is reset: the name is cleared and the change panel is hidden
            // again.
            UserName = "";
            PasswordChangeVisibility = Visibility.Collapsed;
        }
    }
}
