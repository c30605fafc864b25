// Stand-in for the frame (a device: a frame controller with module slots), which can't be had
// here. It keeps a small frame in memory and answers the client over the frame's own protocols on
// the given address: CCSP, the file transfer, and version.xml over HTTP. Each protocol's part is
// in its own file of this partial class.
using System;
using System.Net;

namespace Frame
{
    public sealed partial class FrameStandIn : IDisposable
    {
        public FrameStandIn(IPAddress address, string fileFolder, int httpPort)
        {
            Address = address;
            FileFolder = fileFolder;
            HttpPort = httpPort;
        }

        public IPAddress Address { get; private set; }

        public string FileFolder { get; private set; }

        public int HttpPort { get; private set; }

        public void Start()
        {
            StartCcsp();
            StartFileTransfer();
            StartHttp();
        }

        public void Dispose()
        {
            StopCcsp();
            StopFileTransfer();
            StopHttp();
        }

        partial void StartCcsp();
        partial void StopCcsp();
        partial void StartFileTransfer();
        partial void StopFileTransfer();
        partial void StartHttp();
        partial void StopHttp();
    }
}
