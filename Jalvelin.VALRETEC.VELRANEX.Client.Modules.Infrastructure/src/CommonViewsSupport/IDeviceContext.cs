using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    /// <summary>
    /// What a view is opened for: one device of the frame.
    /// </summary>
    public interface IDeviceContext
    {
        IDevice Device { get; }
    }
}
