namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// Exposed commands for alram management.
    /// </summary>
    public class AlarmCommand
    {
        /// <summary>
        /// Command: Query current unacknow alarms.
        /// </summary>
        public readonly static string ActiveAlarm = "ActiveAlarm";

        /// <summary>
        /// Command: Query all alarms stored in CCSP agent.
        /// </summary>
        public readonly static string AllAlarm = "AllAlarm";

        /// <summary>
        /// Command: Query alarms in specific group.
        /// </summary>
        public readonly static string GroupAlarm = "GroupAlarm";
    }
}
