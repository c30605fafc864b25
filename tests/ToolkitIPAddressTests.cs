using System;
using Jalvelin.VALRETEC.Toolkit.Silverlight.Controls;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    // IPAddress is what VelranexIPAddressControl parses its IpAddress string into; the control's
    // per-rule octet ranges live in its WPF event handlers and are not reachable here.
    public class ToolkitIPAddressTests
    {
        [Fact]
        public void RejectsBadOctetsAndOctetCounts()
        {
            // An octet above 255 throws the FormatException that a non-numeric octet throws too.
            Assert.Throws<FormatException>(() => new IPAddress("256.1.1.1"));
            Assert.Throws<FormatException>(() => new IPAddress("1.x.1.1"));
            Assert.Throws<ArgumentException>(() => new IPAddress("1.2.3"));
        }
    }
}
