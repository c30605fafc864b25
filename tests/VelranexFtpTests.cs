using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Frame;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.VelranexFtp;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    public class VelranexFtpTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ftp-" + Guid.NewGuid().ToString("N"));
        private readonly FrameStandIn _frame;

        public VelranexFtpTests()
        {
            Directory.CreateDirectory(_folder);
            _frame = new FrameStandIn(IPAddress.Loopback, _folder, 8080);
            _frame.Start();
            DeviceManager.Instance.Adapters[DeviceManager.DeviceType.VelranexFtp] = new VelranexFtpAdapter();
        }

        public void Dispose()
        {
            DeviceManager.Instance.Adapters.Clear();
            _frame.Dispose();
            Directory.Delete(_folder, true);
        }

        // A request through DeviceManager; Wait returns the states its callbacks saw, up to the last.
        private sealed class Transfer
        {
            public readonly List<TransferState> States = new List<TransferState>();
            private readonly ManualResetEventSlim _ended = new ManualResetEventSlim();
            public FileTransferObject Result;

            public Transfer(RequestArguments ra)
            {
                DeviceManager.Instance.Request(new RequestContext(ra, (a, obj, token) =>
                {
                    Result = (FileTransferObject)obj;
                    States.Add(Result.State);
                    if (Result.State == TransferState.Completed || Result.State == TransferState.Failed || Result.State == TransferState.Error)
                        _ended.Set();
                }, this));
            }

            public TransferState Wait()
            {
                Assert.True(_ended.Wait(5000), "no end: " + string.Join(",", States));
                return States.Last();
            }
        }

        private static Transfer File(RequestType type, string name, byte[] data = null)
        {
            FileTransferObject fto = new FileTransferObject { Filename = name, FileData = data, FileSize = data == null ? 0 : data.Length };
            return new Transfer(new RequestArguments("127.0.0.1", type, fto));
        }

        private static void AssertInOrder(Transfer t, params TransferState[] order)
        {
            int at = 0;
            foreach (TransferState s in t.States)
            {
                while (at < order.Length && order[at] != s) at++;
                Assert.True(at < order.Length, "out of order: " + string.Join(",", t.States));
            }
        }

        [Fact]
        public void UploadThenDownloadGivesBackTheSameBytes()
        {
            byte[] data = Enumerable.Range(0, 150000).Select(i => (byte)(i * 7)).ToArray();
            Transfer put = File(RequestType.VelranexFtpPut, "/user/users.xml", data);
            Transfer get = File(RequestType.VelranexFtpGet, "/user/users.xml");

            Assert.Equal(TransferState.Completed, put.Wait());
            Assert.Equal(TransferState.Completed, get.Wait());
            Assert.Equal(data, System.IO.File.ReadAllBytes(Path.Combine(_folder, "user", "users.xml")));
            Assert.Equal(data, get.Result.FileData);
            AssertInOrder(put, TransferState.Initiating, TransferState.Transferring, TransferState.Completed);
            AssertInOrder(get, TransferState.Transferring, TransferState.Initiating, TransferState.Receiving, TransferState.Completed);
        }

        [Fact]
        public void UpgradeUploadArrivesOnTheUpgradePort()
        {
            byte[] image = { 1, 2, 3, 4, 5 };
            Assert.Equal(TransferState.Completed, File(RequestType.VelranexFtpUpgrade, "image.bin", image).Wait());
            Assert.Equal(image, System.IO.File.ReadAllBytes(Path.Combine(_folder, "upgrade", "image.bin")));
        }

        [Fact]
        public void CommandIsAcknowledged()
        {
            Transfer cmd = new Transfer(new RequestArguments("127.0.0.1", RequestType.VelranexFtpCmd, "reboot"));
            Assert.Equal(TransferState.Completed, cmd.Wait());
            Assert.Equal(new[] { "reboot" }, _frame.Commands);
        }

        [Fact]
        public void MissingFileEndsAsAFailedTransfer()
        {
            Assert.Equal(TransferState.Failed, File(RequestType.VelranexFtpGet, "/user/none.xml").Wait());
        }
    }
}
