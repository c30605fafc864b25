/*
 * Drives a frame device's container screen. Setting Context attaches to the device, builds the
 * configuration view, reads an optional help path, selects the starting tab and finds the device's
 * alarm data. It keeps lock-button state in step with the device's state and the current user's
 * access mode. The lock command reloads the user profiles, toggles the access mode and saves it
 * through one-shot event handlers. Dispose detaches the device and alarm-service handlers that
 * context changes may have attached.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views;
using GalaSoft.MvvmLight.Helpers;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using System.Windows.Input;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public class FrameDeviceContainerViewModel : NotifyPropertyChangedBase, IDisposable
    {
        private  IFrameDeviceContext _context;
        private IDevice _frameDevice;
        private ICommand _tabSelectedCommand;
        private ICommand _changeLockModeCommand;
        private bool _isLockButtonEnabled = true;
        /// <summary>
        /// Starts as unlocked, but the first context assignment recomputes it from the device state
        /// and access mode.
        /// </summary>
        private string _lockStatus = LockModeStatus.Unlocked;
        private UserControl _alarmView;
        private string _deviceName;
        private UserControl _configurationContainerView;
        private AlarmServices.MonitorData _alarmDevice;
        /// <summary>
        /// Set only when the device's property map has a help-path entry; that is the same case
        /// that enables the help button.
        /// </summary>
        private string _helpPath;
        private ICommand _showHelpCommand;
        private bool _isHelpButtonEnabled;
        /// <summary>
        /// Holds the tab identifier taken from the context, which the view uses to pick its initial
        /// tab.
        /// </summary>
        private string _selectedTabIndex;

        public IFrameDeviceContext Context
        {
            get
            {
                return _context;
            }
            set
            {
                _context = value;

                // Every assignment, even of the same context, reruns the whole setup in
                // OnContextChanged.
                OnContextChanged(_context);
            }
        }

        public IDevice FrameDevice
        {
            get
            {
                return _frameDevice;
            }
            private set
            {
                // Change notification is raised only when a different device instance is assigned.
                if (_frameDevice != value)
                {
                    _frameDevice = value;

                    NotifyPropertyChanged("FrameDevice");
                }
            }
        }

        public ICommand TabSelectedCommand
        {
            get
            {
                return _tabSelectedCommand;
            }
        }

        public ICurrentUser CurrentUser { get; set; }

        public ICommand ChangeLockModeCommand
        {
            get
            {
                return _changeLockModeCommand;
            }
        }

        public bool IsLockButtonEnabled
        {
            get
            {
                return _isLockButtonEnabled;
            }
            set
            {
                _isLockButtonEnabled = value;

                NotifyPropertyChanged("IsLockButtonEnabled");
            }
        }

        public string LockStatus
        {
            get
            {
                return _lockStatus;
            }
            set
            {
                _lockStatus = value;
                NotifyPropertyChanged("LockStatus");
            }
        }

        public UserControl AlarmView
        {
            get
            {
                return _alarmView;
            }
            set
            {
                _alarmView = value;
                NotifyPropertyChanged("AlarmView");
            }
        }

        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
                NotifyPropertyChanged("DeviceName");
            }
        }

        public UserControl ConfigurationContainerView
        {
            get
            {
                return _configurationContainerView;
            }
            set
            {
                _configurationContainerView = value;
                NotifyPropertyChanged("ConfigurationContainerView");
            }
        }

        public AlarmServices.MonitorData AlarmDevice
        {
            get
            {
                return _alarmDevice;
            }
            set
            {
                if (_alarmDevice != value)
                {
                    _alarmDevice = value;
                    NotifyPropertyChanged("AlarmDevice");
                }
            }
        }

        public ICommand ShowHelpCommand
        {
            get
            {
                return _showHelpCommand;
            }
        }

        public bool IsHelpButtonEnabled
        {
            get
            {
                return _isHelpButtonEnabled;
            }
            set
            {
                _isHelpButtonEnabled = value;
                NotifyPropertyChanged("IsHelpButtonEnabled");
            }
        }

        public string SelectedTabIndex
        {
            get
            {
                return _selectedTabIndex;
            }
            set
            {
                _selectedTabIndex = value;
                NotifyPropertyChanged("SelectedTabIndex");
            }
        }

        /// <summary>
        /// The commands are built once here. CurrentUser is read from the retriever at
        /// construction, and the lock logic later reads its Profile.
        /// </summary>
        public FrameDeviceContainerViewModel()
        {
            _tabSelectedCommand = new DelegateCommand<object>(OnTabSelectionChanged);
            _changeLockModeCommand = new DelegateCommand<object>(OnLockModeChanged);

            _showHelpCommand = new DelegateCommand<object>(OnShowHelp);
            _isHelpButtonEnabled = false;

            CurrentUser = CurrentUserRetriever.Instance.CurrentUser;
        }

        private bool _disposed;

        public void Dispose()
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (_disposed)
                return;
            _disposed = true;

            if (FrameDevice != null)
            {
                FrameDevice.PropertyChanged -= DeviceModel_PropertyChanged;
            }

            AlarmServices.Instance.OnAlarmServiceReady -= OnAlarmServiceReady;
        }

        /// <summary>
        /// The order matters. The old device's handler is removed first, so state changes from a
        /// previously shown device stop updating this screen. Lock settings are then computed for
        /// the new device before its handler is attached.
        /// </summary>
        private void OnContextChanged(IFrameDeviceContext context)
        {
            if (FrameDevice != null)
            {
                FrameDevice.PropertyChanged -= DeviceModel_PropertyChanged;
            }

            FrameDevice = context.Device;

            ChangeLockModeSettings();

            if (FrameDevice != null)
            {
                FrameDevice.PropertyChanged += DeviceModel_PropertyChanged;
            }

            ConfigurationContainerView = FrameDeviceConfigurationContainerViewFactory.Create(context);

            DeviceName = context.Device.DisplayName;

            object helpPathObj;
            // The help button stays disabled unless the device publishes a help path.
            if (FrameDevice.PropertyMap.TryGetValue(BindingDictionary.Device.HelpPath, out helpPathObj))
            {
                this.IsHelpButtonEnabled = true;
                _helpPath = helpPathObj.ToString();
            }

            SelectedTabIndex = context.TabId;

            // If alarms are already available, the lookup runs now. Otherwise it is deferred until
            // the service raises its ready event.
            if (AlarmServices.Instance.IsAlarmServiceReady)
            {
                OnAlarmServiceReady(this, new EventArgs());
            }
            else
            {
                AlarmServices.Instance.OnAlarmServiceReady += OnAlarmServiceReady;
            }
        }

        private void DeviceModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only State changes matter here, because the lock button depends only on the device
            // state and the user's access mode.
            if (e.PropertyName == BindingDictionary.Device.State)
            {
                ChangeLockModeSettings();
            }
        }

        private void ChangeLockModeSettings()
        {
            // The button is disabled while the device state is postFailed, postInProgress or
            // written. For example, in state written, IsLockButtonEnabled becomes false and
            // LockStatus becomes Locked, whatever the access mode. In any other state with
            // AccessMode.Control, the status is Unlocked.
            IsLockButtonEnabled = (FrameDevice.State != DeviceState.postFailed) && (FrameDevice.State != DeviceState.postInProgress) &&
                !(FrameDevice.State == DeviceState.written) ? true : false;
            LockStatus = CurrentUser.Profile.AccessMode == AccessMode.Control && IsLockButtonEnabled? LockModeStatus.Unlocked : LockModeStatus.Locked;
        }

        private void OnAlarmServiceReady(object sender, EventArgs e)
        {
            // The alarm tree is searched by the device URI. If no node is found, AlarmDevice keeps
            // its previous value.
            var alarmTreeNode = AlarmServices.Instance.FindObjectIDTreeNode(FrameDevice.Uri);

            if (alarmTreeNode != null)
            {
                AlarmDevice = alarmTreeNode.UserData as AlarmServices.MonitorData;
            }
        }
        private void OnTabSelectionChanged(object parameter)
        {
            // The command parameter is expected to be the TabControl. Other values are ignored.
            TabControl tabControl = parameter as TabControl;

            if (tabControl != null)
            {
                TabItem tabItem = tabControl.SelectedItem as TabItem;

                // The alarm view is created lazily, the first time a tab named "Alarms" (any
                // letter case) is selected. Later selections reuse it.
                if (tabItem != null && tabItem.Name.Equals("Alarms", System.StringComparison.InvariantCultureIgnoreCase) &&
                    AlarmView == null)
                {
                    AlarmView = ConfigureAlarmViewFactory.Create(Context);
                }
            }
        }
        private void OnLockModeChanged(object parameter)
        {
            // The handler is attached before LoadUsers is called, so the completion callback is
            // not missed. OnLoadUsers removes it again, making each click a one-shot request.
            UserProfileManager.Instance.OnLoadUsersEvent += OnLoadUsers;
            UserProfileManager.Instance.LoadUsers();
        }
        public void OnLoadUsers(bool result)
        {
            // The handler detaches itself first, so a later load started elsewhere does not toggle
            // the mode again.
            UserProfileManager.Instance.OnLoadUsersEvent -= OnLoadUsers;

            // If failed to load user then alert and do nothing.
            if (result == false)
            {
                string msg = "Failed to retrieve user settings. Please try again.";
                FlexMessageBox.Show(msg, "");
                return;
            }

            var accessMode = CurrentUser.Profile.AccessMode;
            var user = UserProfileManager.Instance.GetUser(CurrentUserRetriever.Instance.CurrentUser.Profile.Name);
            // The mode toggles: None becomes Control, and any other mode becomes None.
            user.AccessMode = accessMode == AccessMode.None ? AccessMode.Control : AccessMode.None;
            user.IsAuthenticated = true;
            // The retriever's current user gets the reloaded profile with the toggled mode, marked
            // as authenticated.
            CurrentUserRetriever.Instance.CurrentUser.Profile = user;

            //Save
            UserProfileManager.Instance.OnSaveUsersEvent += OnSaveUsers;
            UserProfileManager.Instance.SaveUsers();
            // The lock state is recomputed right after the save is started. It does not wait for
            // the result in OnSaveUsers.
            ChangeLockModeSettings();
        }

        public void OnSaveUsers(bool result)
        {
            // The handler is one-shot, like the load handler. On success nothing more happens,
            // because the new mode was already applied in OnLoadUsers.
            UserProfileManager.Instance.OnSaveUsersEvent -= OnSaveUsers;

            // If failed to save user then alert and do nothing.
            if (result == false)
            {
                string msg = "Failed to save user access mode. Please try again.";
                FlexMessageBox.Show(msg, "");
                return;
            }
        }

        private void OnShowHelp(object parameter)
        {
            // The help button is enabled only when _helpPath was read from the device, so this
            // runs with the path found in OnContextChanged.
            HelpManager.ShowHelpPopup(_helpPath);
        }
    }
}
