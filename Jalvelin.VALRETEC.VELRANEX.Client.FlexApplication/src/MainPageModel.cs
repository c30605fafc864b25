/*
 * View model for the main page: it holds the displayed shell content, the frame title and
 * description, and the user name with its visibility. Construction initializes an
 * ApplicationEnvironment and subscribes to the shell manager, whose OnLoadNextShellContent event
 * swaps the shown shell; each swap refreshes the user fields. Logout tears down and rebuilds the
 * device environment before asking the shell manager for the next content. App.InitParams values
 * override the frame labels and, when a user group is given, set the user's group instead of
 * showing a name.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.FlexLogonShell;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexApplication
{
    public class MainPageModel : NotifyPropertyChangedBase
    {
        private UserControl _shellContent;

        private ICommand _logoutCommand;
        private ICommand _openThemeConfigurationCommand;

        /// <summary>
        /// Each model owns one environment; the constructor initializes it and logout terminates
        /// and reinitializes the same instance.
        /// </summary>
        private ApplicationEnvironment _appEnv = new ApplicationEnvironment();

        private string _frameTitle = "Frame";
        private string _frameDescription = "Parameter/Alarm Control";

        public MainPageModel()
        {
            // Runs before the event subscription, so adapters are registered before any shell
            // content can be loaded through this model.
            _appEnv.Initialize();
            ShellManager.OnLoadNextShellContent += LoadNextShellContent;

            // hide the header->footer transition by pre-drawning the footer
#pragma warning disable 168, 219
            var trick = App.Current.Resources["HeaderAreaBackground"];
#pragma warning restore 168, 219

            // Init parameters only replace the default "Frame" and "Parameter/Alarm Control"
            // labels when their keys are present.
            if (App.InitParams != null)
            {
                if (App.InitParams.ContainsKey(App.FrameNameKey))
                {
                    FrameTitle = App.InitParams[App.FrameNameKey];
                }
                if (App.InitParams.ContainsKey(App.FrameDescriptionKey))
                {
                    FrameDescription = App.InitParams[App.FrameDescriptionKey];
                }
            }
        }

        public IShellManagement ShellManager
        {
            get { return ShellManagerRetriever.ShellManager; }
        }

        public string FrameTitle
        {
            get
            {
                return _frameTitle;
            }
            set
            {
                if (_frameTitle != value)
                {
                    _frameTitle = value;
                    NotifyPropertyChanged("FrameTitle");
                }
            }
        }

        public string FrameDescription
        {
            get
            {
                return _frameDescription;
            }
            set
            {
                if (_frameDescription != value)
                {
                    _frameDescription = value;
                    NotifyPropertyChanged("FrameDescription");
                }
            }
        }

        public UserControl ShellContent
        {
            get
            {
                return _shellContent;
            }

            set
            {
                // Setting the same content again does nothing; each real change, including a
                // change to null, reruns UpdateUserProfile.
                if (value != _shellContent)
                {
                    _shellContent = value;
                    NotifyPropertyChanged("ShellContent");
                    UpdateUserProfile();
                }
            }
        }

        private string _userName = "";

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

        private Visibility _isUserNameVisible = Visibility.Collapsed;

        public Visibility IsUserNameVisible
        {
            get { return _isUserNameVisible; }
            set
            {
                if (value != _isUserNameVisible)
                {
                    _isUserNameVisible = value;
                    NotifyPropertyChanged("IsUserNameVisible");
                    // ShowDtsLogo is derived from this value, so its change is announced here as
                    // well.
                    NotifyPropertyChanged("ShowDtsLogo");
                }
            }
        }

        public Visibility ShowDtsLogo
        {
            get
            {
                // The logo shows exactly when the user name is hidden, for example Collapsed name
                // gives a Visible logo.
                return IsUserNameVisible == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public ICommand LogoutCommand
        {
            get
            {
                // The command is created on first read and the same instance is returned
                // afterwards.
                return _logoutCommand ?? (_logoutCommand = new DelegateCommand<object>(LogoutCommandHandler));
            }
        }

        /// <summary>
        /// Order matters: adapters are stopped and cleared, new ones are registered, then the shell
        /// manager loads the next content through the subscribed event.
        /// </summary>
        public void LogoutCommandHandler(object obj)
        {
            _appEnv.Terminate();
            // New adapters for the next login; they connect on their first request.
            _appEnv.Initialize();
            ShellManager.LoadNextShellContent();
        }

        public ICommand OpenThemeConfigurationCommand
        {
            get
            {
                return _openThemeConfigurationCommand ?? (_openThemeConfigurationCommand = new DelegateCommand<object>(OpenThemeConfigurationCommandHandler));
            }
        }

        public void OpenThemeConfigurationCommandHandler(object parameter)
        {
            ShellConfigureThemeDialogView shellConfigureThemeDialogView = new ShellConfigureThemeDialogView();
            shellConfigureThemeDialogView.Show();
        }

        /// <summary>
        /// Setting null first raises a ShellContent change with no content, so bindings to the old
        /// shell are dropped before the new one is assigned; the user fields are refreshed for both
        /// assignments.
        /// </summary>
        private void LoadNextShellContent(UserControl shellContent)
        {
            // Unbind the previous device list after the user has logged out.
            if (ShellContent != null)
            {
                ShellContent = null;
            }

            ShellContent = shellContent;
        }

        /// <summary>
        /// Name and visibility are reset first, so a missing user or profile leaves the name empty
        /// and hidden. With a UserGroupKey parameter only the group is set: for the administrators
        /// value Group becomes Administrator, UserName stays empty and ShowDtsLogo stays Visible.
        /// Without it the profile name is shown, but made visible only when the profile is
        /// authenticated.
        /// </summary>
        private void UpdateUserProfile()
        {
            UsernameRetriever adapter = new UsernameRetriever();
            ICurrentUser currentUser = adapter.CurrentUser;
            UserName = "";
            IsUserNameVisible = Visibility.Collapsed;
            if (currentUser != null && currentUser.Profile != null)
            {
                if (App.InitParams != null && App.InitParams.ContainsKey(App.UserGroupKey))
                {
                    if (App.InitParams[App.UserGroupKey] == App.UserGroupAdministrators)
                    {
                        currentUser.Profile.Group = UserGroup.Administrator;
                    }
                    else if (App.InitParams[App.UserGroupKey] == App.UserGroupOperators)
                    {
                        currentUser.Profile.Group = UserGroup.Operator;
                    }
                }
                else
                {
                    UserName = currentUser.Profile.Name;

                    if (currentUser.Profile.IsAuthenticated)
                    {
                        IsUserNameVisible = Visibility.Visible;
                    }
                }
            }
        }
    }
}
