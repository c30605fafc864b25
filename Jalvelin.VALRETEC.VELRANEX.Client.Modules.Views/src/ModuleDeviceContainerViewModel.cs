/*
 * Builds and tracks the view model of one module once Context is set. Setting Context moves the
 * device subscription to the new device, derives State and DeviceName, builds the configuration
 * view and picks a tab. Picking the alarms tab may build the alarm view, and every tab pick is
 * saved. After that, the device's PropertyChanged keeps State and DeviceName current until Dispose
 * removes the handler and disposes the views.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    /// <summary>
    /// View model for one module: its configuration tab (parameter tree and panel) and alarms tab
    /// ("1" and "2"), and its state (available, unavailable, failsafe) from the device's state.
    /// </summary>
    public class ModuleDeviceContainerViewModel : NotifyPropertyChangedBase, IDisposable
    {
        private IModuleDeviceContext _context;
        private IDevice _moduleDevice;
        private string _deviceName;
        private UserControl _configurationView;
        private UserControl _alarmView;
        private string _selectedTabId;
        /// <summary>
        /// LoadedView is only the value before the first Context, since UpdateState never sets it.
        /// </summary>
        private ModuleDeviceContainerViewStates _state = ModuleDeviceContainerViewStates.LoadedView;

        public IModuleDeviceContext Context
        {
            get { return _context; }
            // Context must not be null, because OnContextChanged reads its Device at once; the
            // field is assigned first so the SelectedTabId setter sees the new context.
            set
            {
                _context = value;
                OnContextChanged(_context);
            }
        }

        public IDevice ModuleDevice
        {
            get { return _moduleDevice; }
            private set
            {
                _moduleDevice = value;
                NotifyPropertyChanged("ModuleDevice");
            }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                NotifyPropertyChanged("DeviceName");
            }
        }

        public UserControl ConfigurationView
        {
            get { return _configurationView; }
            set
            {
                _configurationView = value;
                NotifyPropertyChanged("ConfigurationView");
            }
        }

        public UserControl AlarmView
        {
            get { return _alarmView; }
            set
            {
                _alarmView = value;
                NotifyPropertyChanged("AlarmView");
            }
        }

        /// <summary>
        /// The alarms tab ("2") builds its view when first shown; the tab chosen is kept for the
        /// next module shown.
        /// </summary>
        public string SelectedTabId
        {
            get { return _selectedTabId; }
            set
            {
                _selectedTabId = value;
                NotifyPropertyChanged("SelectedTabId");
                // The alarm view is built only when tab "2" is picked, none exists yet and a
                // context is set; later picks of "2" reuse it.
                if (_selectedTabId == "2" && AlarmView == null && Context != null)
                {
                    AlarmView = ConfigureAlarmViewFactory.Create(Context);
                }
                // Runs on every pick, including the one OnContextChanged makes, with the context's
                // view type or null when there is no context.
                DeviceViewStateService.Instance.SaveModuleDeviceViewState(_selectedTabId, Context == null ? null : Context.SelectedViewType);
            }
        }

        public ModuleDeviceContainerViewStates State
        {
            get { return _state; }
            set
            {
                // Raises no notification when UpdateState works out the state already held.
                if (_state != value)
                {
                    _state = value;
                    NotifyPropertyChanged("State");
                }
            }
        }

        private void OnContextChanged(IModuleDeviceContext context)
        {
            // Drops the handler from the previous device, so its changes no longer update this
            // model after the switch.
            if (ModuleDevice != null)
            {
                ModuleDevice.PropertyChanged -= OnDevicePropertyChanged;
            }
            ModuleDevice = context.Device;
            DeviceName = ModuleDevice.DisplayName;
            ModuleDevice.PropertyChanged += OnDevicePropertyChanged;
            // Runs after subscribing, so State matches the new device from the start.
            UpdateState();

            ConfigurationView = ParameterTreeViewFactory.Create(new FrameDeviceGeneralViewModel.FavoritesViewContext(ModuleDevice));
            // Set last, once ConfigurationView exists. A context tab of null or "" picks "1"; a
            // tab of "2" builds the alarm view in the setter.
            SelectedTabId = String.IsNullOrEmpty(context.SelectedTabId) ? "1" : context.SelectedTabId;
        }

        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only State and DisplayName changes matter here; any other property change is
            // ignored.
            if (e.PropertyName == BindingDictionary.Device.State)
            {
                UpdateState();
            }
            else if (e.PropertyName == BindingDictionary.Device.DisplayName)
            {
                DeviceName = ModuleDevice.DisplayName;
            }
        }

        private void UpdateState()
        {
            // Inactive or NotConnected give DeviceUnavailable, FailSafe gives DeviceFailsafe, and
            // any other state, such as Managed, gives DeviceAvailable.
            switch (ModuleDevice.State)
            {
                case DeviceState.Inactive:
                case DeviceState.NotConnected:
                    State = ModuleDeviceContainerViewStates.DeviceUnavailable;
                    break;
                case DeviceState.FailSafe:
                    State = ModuleDeviceContainerViewStates.DeviceFailsafe;
                    break;
                default:
                    State = ModuleDeviceContainerViewStates.DeviceAvailable;
                    break;
            }
        }

        public void Dispose()
        {
            // Removes the handler so the device stops calling into this model; each view is
            // disposed only if it implements IDisposable.
            if (ModuleDevice != null)
            {
                ModuleDevice.PropertyChanged -= OnDevicePropertyChanged;
            }
            (ConfigurationView as IDisposable)?.Dispose();
            (AlarmView as IDisposable)?.Dispose();
        }
    }
}
