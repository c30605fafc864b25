/*
 * View model for a configuration screen. The constructor fills its imports from a composition
 * container kept in AppDomain data, creates both commands, and builds the preset and detail views
 * around one shared device context. A device can be selected in two ways: through
 * SelectDeviceCommand, or through a shell message carrying a device id that DeviceManager resolves
 * and hands back through a callback. Both routes end in OnSelectDevice, which updates
 * SelectedDevice and pushes the device into the shared context so the views are notified.
 * ChangeModeCommand switches the user's access mode and saves profiles, listening for the save
 * result once per change.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Containers
{
    public class ConfigurationContainerViewModel : NotifyPropertyChangedBase
    {
        private Brush _bannerBackground = new SolidColorBrush(Color.FromArgb(0xff, 0x4d, 0x4d, 0x4d));
        private DelegateCommand<object> _changeModeCommand;

        private UserControl _configurationDetailView;
        private SelectedDeviceContext _configurationDetailViewContext;
        private string _frameUri;
        private UserControl _presetView;
        private DelegateCommand<object> _selectDeviceCommand;
        private IDevice _selectedDevice;
        private Visibility _systemNavigationAreaVisibility;


        public ConfigurationContainerViewModel()
        {
            // Runs first so imported members are set before any other step; the container is read
            // from the AppDomain data slot named "CompositionContainer" and cast to
            // ICompositionService.
            AttributedModelServices.SatisfyImportsOnce((ICompositionService) AppDomain.CurrentDomain.GetData("CompositionContainer"), this);

            _selectDeviceCommand = new DelegateCommand<object>(OnSelectDevice);
            _changeModeCommand = new DelegateCommand<object>(OnChangeModeSelected);
            _configurationDetailViewContext = new SelectedDeviceContext();
            _frameUri = HostFrameInfo.Instance.FrameUri;

            // Both views get the same context instance (the field here, the property on the next
            // line), so one SetSelectedDevice call reaches both.
            PresetView = PresetContainerViewFactory.Create(_configurationDetailViewContext);
            ConfigurationDetailView = DeviceContainerViewFactory.Create(ConfigurationDetailViewContext);
            CurrentUser = CurrentUserRetriever.Instance.CurrentUser;

            var shellMessageRetriver = new ShellMessengerRetriever();
            // From here on, ShellMsgReceiver is called for every shell message.
            shellMessageRetriver.Messenger.Register(ShellMsgReceiver);
        }


        public ICommand ChangeModeCommand
        {
            get { return _changeModeCommand; }
        }

        public ICommand SelectDeviceCommand
        {
            get { return _selectDeviceCommand; }
        }

        public string FrameUri
        {
            get { return _frameUri; }
            set
            {
                // Notifies only on a real change; PresetView, ConfigurationDetailView and
                // SystemNavigationAreaVisibility notify on every assignment.
                if (_frameUri != value)
                {
                    _frameUri = value;
                    NotifyPropertyChanged("FrameUri");
                }
            }
        }

        public IDevice SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                if (_selectedDevice != value)
                {
                    _selectedDevice = value;
                    NotifyPropertyChanged("SelectedDevice");
                }
            }
        }

        public ICurrentUser CurrentUser { get; set; }

        public UserControl PresetView
        {
            get { return _presetView; }
            set
            {
                _presetView = value;
                NotifyPropertyChanged("PresetView");
            }
        }

        public UserControl ConfigurationDetailView
        {
            get { return _configurationDetailView; }
            set
            {
                _configurationDetailView = value;
                NotifyPropertyChanged("ConfigurationDetailView");
            }
        }

        public Brush BannerBackground
        {
            get { return _bannerBackground; }
            set
            {
                if (_bannerBackground != value)
                {
                    _bannerBackground = value;
                    NotifyPropertyChanged("BannerBackground");
                }
            }
        }

        public Visibility SystemNavigationAreaVisibility
        {
            get { return _systemNavigationAreaVisibility; }
            set
            {
                _systemNavigationAreaVisibility = value;
                NotifyPropertyChanged("SystemNavigationAreaVisibility");
            }
        }

        /// <summary>
        /// Exposes the context that both child views were created with.
        /// </summary>
        public IMonitoredSelectedDeviceContext ConfigurationDetailViewContext
        {
            get { return _configurationDetailViewContext; }
        }

        private void ShellMsgReceiver(IShellMessage msg)
        {
            if (msg == null)
                return;

            // Messages whose Command does not contain the configuration go-to command are ignored.
            if (msg.Command.Contains(FlexInfo.GoToCommand.Configuration))
            {
                var deviceId = msg.Data as string;
                if (string.IsNullOrEmpty(deviceId))
                    return;

                // Only the text before the first backslash is used as the device identity, e.g.
                // "abc\def" gives "abc"; a leading backslash gives an empty identity and the
                // message is dropped.
                var chunks = deviceId.Split('\\');
                var identity = chunks[0];
                if (string.IsNullOrEmpty(identity))
                    return;
                // The lookup result comes back through OnQueryDeviceCallback, with this view model
                // passed as the token.
                var context = new RequestContext(new RequestArguments(identity, RequestType.Device, null, null), OnQueryDeviceCallback, this);
                DeviceManager.Instance.Request(context);
            }
        }

        private void OnQueryDeviceCallback(RequestArguments ra, object obj, object token)
        {
            // A result that is not an IDevice becomes null, which clears the current selection if
            // one is set.
            OnSelectDevice(obj as IDevice);
        }

        private void OnSelectDevice(object parameter)
        {
            // The context is updated only when the device actually changes, because
            // SetSelectedDevice raises its event on every call.
            if (SelectedDevice != (parameter as IDevice))
            {
                SelectedDevice = parameter as IDevice;
                _configurationDetailViewContext.SetSelectedDevice(SelectedDevice);
            }
        }

        private void OnChangeModeSelected(object parameter)
        {
            if (parameter == null) return;
            // The parameter must be a boxed bool: true selects Advanced, false selects Simple.
            var mode = (bool) parameter;

            CurrentUser.Profile.AccessMode = mode ? AccessMode.Advanced : AccessMode.Simple;
            // Subscribes before saving so the completion callback is not missed; each mode change
            // adds one subscription, and OnSaveUsers removes it.
            UserProfileManager.Instance.OnSaveUsersEvent += OnSaveUsers;
            UserProfileManager.Instance.SaveUsers();
        }

        public void OnSaveUsers(bool result)
        {
            // Unsubscribes first so this handler runs once per save; a successful save needs no
            // further action.
            UserProfileManager.Instance.OnSaveUsersEvent -= OnSaveUsers;
            if (!result)
            {
                FlexMessageBox.Show("Failed to save user access mode. Please try again.", "");
                return;
            }
        }

        /// <summary>
        /// Holds the currently selected device and raises SelectedDeviceChanged on every
        /// SetSelectedDevice call, even if the device is the same.
        /// </summary>
        private class SelectedDeviceContext : IMonitoredSelectedDeviceContext
        {
            public SelectedDeviceContext()
            {
                Device = null;
            }

            #region IMonitoredSelectedDeviceContext Members

            public void SetSelectedDevice(IDevice device)
            {
                Device = device;
                // The event field is null when nothing has subscribed, so it is checked before
                // raising.
                if (SelectedDeviceChanged != null)
                    SelectedDeviceChanged(this, new SelectedDeviceChangedEventArgs(Device));
            }

            public IDevice Device { get; private set; }
            public event EventHandler<SelectedDeviceChangedEventArgs> SelectedDeviceChanged;

            #endregion
        }
    }
}
