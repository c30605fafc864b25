using System;
using System.ComponentModel;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services
{
    /// <summary>
    /// What the views may do with a device: its parameters can be edited unless it is in
    /// failsafe. Follows the device's state until disposed.
    /// </summary>
    public class DeviceAppExtension : NotifyPropertyChangedBase, IDisposable
    {
        private IDevice _device;

        public DeviceAppExtension(IDevice device)
        {
            _device = device;
            if (_device != null)
            {
                _device.PropertyChanged += OnDevicePropertyChanged;
            }
        }

        public bool IsEditingEnabled
        {
            get { return _device != null && _device.State != DeviceState.FailSafe; }
        }

        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == BindingDictionary.Device.State)
            {
                NotifyPropertyChanged(BindingDictionary.DeviceAppExtension.IsEditingEnabled);
            }
        }

        public void Dispose()
        {
            if (_device != null)
            {
                _device.PropertyChanged -= OnDevicePropertyChanged;
                _device = null;
            }
        }
    }
}
