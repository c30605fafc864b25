using System;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    /// <summary>
    /// The frame view's device and the tab it opens on ("1" the default tab, "2" the faults tab).
    /// </summary>
    public interface IFrameDeviceContext : IDeviceContext
    {
        string TabId { get; }
    }

    /// <summary>
    /// The module view's device, the tab and view type it opens on, and the parameter folder to
    /// preselect (empty for none).
    /// </summary>
    public interface IModuleDeviceContext : IDeviceContext
    {
        string SelectedTabId { get; }
        string SelectedViewType { get; }
        string SelectedParameterFolderUri { get; }
    }

    /// <summary>
    /// A device whose parameter views show favourites; FavoritesChanged tells them to refetch.
    /// </summary>
    public interface IFavoriteViewContext : IDeviceContext
    {
        event EventHandler FavoritesChanged;
    }

    /// <summary>
    /// The device selected in the configuration tab; SelectedDeviceChanged follows each selection.
    /// </summary>
    public interface IMonitoredSelectedDeviceContext
    {
        IDevice Device { get; }
        event EventHandler<SelectedDeviceChangedEventArgs> SelectedDeviceChanged;
    }

    public class SelectedDeviceChangedEventArgs : EventArgs
    {
        public IDevice SelectedDevice { get; private set; }

        public SelectedDeviceChangedEventArgs(IDevice selectedDevice)
        {
            SelectedDevice = selectedDevice;
        }
    }
}
