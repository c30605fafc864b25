/*
 * Delegate that receives NotificationArguments plus one extra object argument.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public delegate void NotificationCallback(NotificationArguments na, object obj);
}
