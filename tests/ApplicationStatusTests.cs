using System.Threading;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    public class ApplicationStatusTests
    {
        [Fact]
        public void ConnectToWhereNothingListensReportsAFailedConnection()
        {
            DeviceManager.Instance.Adapters[DeviceManager.DeviceType.Ccsp] = new CcspAdapter(4517);
            try
            {
                IApplicationStatus status = new ApplicationStatusRetriever().AppStatus;
                IConnection connection = null;
                var done = new ManualResetEventSlim();
                status.ConnectionStatusChanged += (s, e) => { connection = e.Connection; done.Set(); };

                status.ConnectTo("127.0.0.1");

                Assert.True(done.Wait(10000), "no connection status");
                Assert.False(connection.IsConnected);
                Assert.True(status.Abort);
            }
            finally
            {
                DeviceManager.Instance.Terminate();
                DeviceManager.Instance.Adapters.Clear();
            }
        }
    }
}
