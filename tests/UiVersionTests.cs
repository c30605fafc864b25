using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Jalvelin.VALRETEC.VELRANEX.Client.FlexApplication;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    // The version check: version.xml from the frame, read into the current UI version.
    public class UiVersionTests : FrameFilesTests
    {
        private static string CheckVersion()
        {
            // The wait below only ends if the handler updates this same object, which the test
            // relies on.
            CurrentUiVersion current = new UiVersionRetriever().Version;
            var updated = new ManualResetEventSlim();
            PropertyChangedEventHandler onUpdate = (s, e) => updated.Set();
            current.PropertyChanged += onUpdate;
            new XmlDownload().Execute("http://127.0.0.1:8080/version.xml", new ApplicationEnvironment().OnVersionDownloadCompleted);
            Assert.True(updated.Wait(5000));
            current.PropertyChanged -= onUpdate;
            return current.RemoteVersion.Version;
        }

        [Fact]
        public void VersionCheckReadsTheFramesVersionXml()
        {
            File.WriteAllText(Path.Combine(_folder, "version.xml"), "<UiVersion><Version>2.3.4</Version></UiVersion>");
            Assert.Equal("2.3.4", CheckVersion());
        }

        [Fact]
        public void UnreadableVersionXmlLeavesTheDefaults()
        {
            // PropertyChanged is still raised for this file, but the version stays the default of
            // a new UiVersion.
            File.WriteAllText(Path.Combine(_folder, "version.xml"), "<Other>2.3.4</Other>");
            Assert.Equal(new UiVersion().Version, CheckVersion());
        }
    }
}
