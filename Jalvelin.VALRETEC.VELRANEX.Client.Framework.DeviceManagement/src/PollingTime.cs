/*
 * Shared minimum polling interval, 2 seconds, held in a writable static field.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public static class PollingTime
    {
        public static int MIN_POLL_TIMESPAN = 2; //2 seconds
    }
}
