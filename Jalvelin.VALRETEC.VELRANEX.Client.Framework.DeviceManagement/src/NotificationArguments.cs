/*
 * Carries one notification: the URI of the object it concerns and the kind of notification, both
 * set by the constructor.
 */
using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// The defination for alarm notification argument.
    /// </summary>
    public class NotificationArguments
    {
        public string Uri;

        public NotificationType NotificationType;

        public NotificationArguments(string uri, 
            NotificationType nt)
        {
            Uri = uri;
            NotificationType = nt;
        }
    }
}
