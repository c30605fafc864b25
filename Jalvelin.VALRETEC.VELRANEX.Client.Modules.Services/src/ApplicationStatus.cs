/*
 * Declares an application status contract: a connection-change event whose arguments carry the
 * affected IConnection, a read-only Abort flag, and a ConnectTo request that takes a URI string.
 */
using System;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services
{
    public class ConnectionStatusChangedEventArgs : EventArgs
    {
        public ConnectionStatusChangedEventArgs(IConnection connection)
        {
            this.Connection = connection;
        }

        public IConnection Connection { get; private set; }
    }

    public interface IApplicationStatus
    {
        event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;
        bool Abort { get; }
        void ConnectTo(string uri);
    }
}
