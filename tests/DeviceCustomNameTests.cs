using System;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Xunit;
using static Jalvelin.VALRETEC.VELRANEX.Client.Tests.CcspJobTests;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    /// <summary>
    /// Job 30: the custom name the device container view gives the selected device shows in its
    /// display name.
    /// </summary>
    [Collection("CcspFrame")]
    public class DeviceCustomNameTests : IDisposable
    {
        public DeviceCustomNameTests(CcspFrameFixture frame)
        {
            DeviceManager.Instance.Adapters.Clear();
            DeviceManager.Instance.Adapters[DeviceManager.DeviceType.Ccsp] = new CcspAdapter(4517);
        }

        public void Dispose()
        {
            DeviceManager.Instance.Terminate();
            DeviceManager.Instance.Adapters.Clear();
        }

        [Fact]
        public void CustomNameShowsInTheDisplayNameUntilCleared()
        {
            IDevice device = Connected();
            Assert.Equal("Slot 01 - Module A", device.DisplayName);
            device.UpdateCustomName("Studio");
            WaitFor(() => device.DisplayName == "Slot 01 - Studio(Module A)");
            device.UpdateCustomName("");
            WaitFor(() => device.DisplayName == "Slot 01 - Module A");
        }
    }
}
