using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services
{
    /// <summary>
    /// An alarm entry of the event list, with the tree node of its device.
    /// </summary>
    public interface IActiveAlarm
    {
        IAlarm Alarm { get; }
        IObjectIdTreeNode TreeNode { get; }
        IObjectIdTreeNode ParentDevice { get; }
        string Category { get; }
    }

    /// <summary>
    /// The step of an alarm query (Key2 of AlarmQueryDescription).
    /// </summary>
    internal enum AlarmQueryTask
    {
        All,
        Active,
        Group
    }
}
