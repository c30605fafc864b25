// Console start of the frame stand-in (see FrameStandIn.cs).
// Arguments: [address] [file folder] [http port]; defaults 127.0.0.1, a temporary folder, 8080.
using System;
using System.IO;
using System.Net;

namespace Frame
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            IPAddress address = args.Length > 0 ? IPAddress.Parse(args[0]) : IPAddress.Loopback;
            string files = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "frame-files");
            int httpPort = args.Length > 2 ? Int32.Parse(args[2]) : 8080;
            Directory.CreateDirectory(files);

            using (FrameStandIn frame = new FrameStandIn(address, files, httpPort))
            {
                frame.Start();
                Console.WriteLine("Frame stand-in on {0} (files in {1}, HTTP port {2}). Press Enter to stop.", address, files, httpPort);
                Console.ReadLine();
            }
        }
    }
}
