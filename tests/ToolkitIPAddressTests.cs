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
        public void ParsesAndNormalisesOctets()
        {
            Assert.Equal("192.168.10.1", new IPAddress("192.168.010.1").ToString());
            Assert.Equal("10..0.1", new IPAddress("10..0.1").ToString());
            Assert.Equal("...", new IPAddress(null).ToString());
            Assert.True(new IPAddress("255.255.255.0") == new IPAddress("255", "255", "255", "0"));
            Assert.False(new IPAddress("10.0.0.1") == new IPAddress("010", "0", "0", "1"));
        }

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
