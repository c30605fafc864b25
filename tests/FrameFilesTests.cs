using System;
using System.IO;
using System.Net;
using Frame;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.VelranexFtp;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    /// <summary>
    /// The frame stand-in over a folder of its own with a user/ folder, and the file-transfer
    /// adapter registered as the program registers it, for the tests of files on the frame.
    /// </summary>
    public abstract class FrameFilesTests : IDisposable
    {
        protected readonly string _folder = Path.Combine(Path.GetTempPath(), "frame-" + Guid.NewGuid().ToString("N"));
        protected readonly FrameStandIn _frame;

        protected FrameFilesTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "user"));
            _frame = new FrameStandIn(IPAddress.Loopback, _folder, 8080);
            _frame.Start();
            DeviceManager.Instance.Adapters[DeviceManager.DeviceType.VelranexFtp] = new VelranexFtpAdapter();
            HostFrameInfo.Instance.FrameUri = "127.0.0.1";
        }

        public void Dispose()
        {
            DeviceManager.Instance.Adapters.Clear();
            _frame.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
