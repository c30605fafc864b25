/*
 * Connects through the status object of ApplicationStatusRetriever, with a CcspAdapter on a chosen
 * port, and reports the connection from the first ConnectionStatusChanged event together with the
 * Abort flag. One test expects a live connection; the other expects a failed one with Abort set.
 */
using System;
using System.Threading;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    [Collection("CcspFrame")]
    public class ApplicationStatusTests
    {
        /// <summary>
        /// ConnectTo through the adapter on the port given (4517: the frame stand-in; 4516:
        /// nothing listens); the connection it reports, with Abort.
        /// </summary>
        private static IConnection ConnectTo(int port, out bool abort)
        {
            DeviceManager.Instance.Adapters[DeviceManager.DeviceType.Ccsp] = new CcspAdapter(port);
            try
            {
                IApplicationStatus status = new ApplicationStatusRetriever().AppStatus;
                IConnection connection = null;
                // The event may be raised on any thread; the test waits for it for up to 10
                // seconds, then fails with "no connection status".
                var done = new ManualResetEventSlim();
                EventHandler<ConnectionStatusChangedEventArgs> handler = (s, e) => { connection = e.Connection; done.Set(); };
                status.ConnectionStatusChanged += handler;

                status.ConnectTo("127.0.0.1");

                Assert.True(done.Wait(10000), "no connection status");
                // Unsubscribed so the handler no longer runs once the method returns.
                status.ConnectionStatusChanged -= handler;
                abort = status.Abort;
                return connection;
            }
            finally
            {
                // Runs even when the wait fails, leaving DeviceManager empty for the next test.
                DeviceManager.Instance.Terminate();
                DeviceManager.Instance.Adapters.Clear();
            }
        }

        [Fact]
        public void ConnectToReportsAConnectedConnection()
        {
            bool abort;
            Assert.True(ConnectTo(4517, out abort).IsConnected);
            Assert.False(abort);
        }

        [Fact]
        public void ConnectToWhereNothingListensReportsAFailedConnection()
        {
            bool abort;
            Assert.False(ConnectTo(4516, out abort).IsConnected);
            Assert.True(abort);
        }
    }
}
