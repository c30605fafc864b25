using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Xunit;
using static Jalvelin.VALRETEC.VELRANEX.Client.Tests.CcspJobTests;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    /// <summary>
    /// The custom name the device container view gives the selected device shows in its
    /// display name.
    /// </summary>
    [Collection("CcspFrame")]
    public class DeviceCustomNameTests : CcspFrameTests
    {
        public DeviceCustomNameTests(CcspFrameFixture frame) : base(frame)
        {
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
