using System;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services
{
    /// <summary>
    /// Gives every caller the one application status.
    /// </summary>
    public class ApplicationStatusRetriever
    {
        private static readonly ApplicationStatus _appStatus = new ApplicationStatus();

        public IApplicationStatus AppStatus
        {
            get { return _appStatus; }
        }
    }

    /// <summary>
    /// Connects to the frame and reports the connection. Abort holds once a connection attempt
    /// has failed, and clears when one succeeds.
    /// </summary>
    internal class ApplicationStatus : IApplicationStatus
    {
        public event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;

        public bool Abort { get; private set; }

        public void ConnectTo(string uri)
        {
            DeviceManager.Instance.Request(new RequestContext(new RequestArguments(uri, RequestType.Connect), OnConnectCallback, this));
        }

        private void OnConnectCallback(RequestArguments ra, object obj, object token)
        {
            IConnection connection = obj as IConnection;
            Abort = connection == null || !connection.IsConnected;

            if (ConnectionStatusChanged != null)
            {
                ConnectionStatusChanged(this, new ConnectionStatusChangedEventArgs(connection));
            }
        }
    }
}
