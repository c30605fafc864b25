
namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// Utilities of subscribing EIS publications
    /// </summary>
    public class AlarmMonitor
    {
        /// <summary>
        /// A public field rather than an event, so any assignment replaces every other subscriber.
        /// </summary>
        public NotificationCallback OnObjectChanged;
    }
}
