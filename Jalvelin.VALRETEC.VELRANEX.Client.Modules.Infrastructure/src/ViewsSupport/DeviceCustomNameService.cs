namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    /// <summary>
    /// The one custom-name service of the client. The device container view model takes it up
    /// before any device is shown; the names themselves come from the frame's custom-name
    /// parameters that the device container view model queries.
    /// </summary>
    public class DeviceCustomNameService
    {
        private static readonly DeviceCustomNameService _instance = new DeviceCustomNameService();

        public static DeviceCustomNameService Instance
        {
            get { return _instance; }
        }
    }
}
