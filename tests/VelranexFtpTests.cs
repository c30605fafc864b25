/*
 * Sends file uploads, downloads, upgrades and commands through DeviceManager to the frame of the
 * FrameFilesTests base class, then checks the base's _folder and _frame for what arrived. Transfer
 * submits its request in its constructor and records every state the callback reports. Wait blocks
 * until a terminal state is seen. Several tests queue a second request behind a cancelled or
 * failed one to show that the queue keeps running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    public class VelranexFtpTests : FrameFilesTests
    {
        // A request through DeviceManager; States holds what its callbacks saw, Wait the last of it.
        private sealed class Transfer
        {
            public readonly List<TransferState> States = new List<TransferState>();
            /// <summary>
            /// This is set only for Completed, Failed or Error. Every other state is just recorded.
            /// </summary>
            private readonly ManualResetEventSlim _ended = new ManualResetEventSlim();
            public FileTransferObject Result;

            public Transfer(RequestArguments ra)
            {
                // The Transfer itself is the third RequestContext argument, and the cancel test
                // hands the same object to CancelRequest. Submitting in the constructor makes
                // creation order the submission order.
                DeviceManager.Instance.Request(new RequestContext(ra, (a, obj, token) =>
                {
                    // Each callback overwrites Result, so after Wait it holds the object from the
                    // last update.
                    Result = (FileTransferObject)obj;
                    States.Add(Result.State);
                    if (Result.State == TransferState.Completed || Result.State == TransferState.Failed || Result.State == TransferState.Error)
                        _ended.Set();
                }, this));
            }

            public TransferState Wait()
            {
                // On timeout the message lists every state seen so far.
                Assert.True(_ended.Wait(5000), "no end: " + string.Join(",", States));
                return States.Last();
            }
        }

        private static Transfer File(RequestType type, string name, byte[] data = null)
        {
            // With no data, FileSize is 0.
            FileTransferObject fto = new FileTransferObject { Filename = name, FileData = data, FileSize = data == null ? 0 : data.Length };
            return new Transfer(new RequestArguments("127.0.0.1", type, fto));
        }

        [Fact]
        public void UploadThenDownloadGivesBackTheSameBytes()
        {
            // Each byte is (byte)(i * 7), which wraps: i = 37 gives 259, stored as 3. The varying
            // pattern makes any reordered or dropped block show.
            byte[] data = Enumerable.Range(0, 150000).Select(i => (byte)(i * 7)).ToArray();
            Transfer put = File(RequestType.VelranexFtpPut, "/user/users.xml", data);
            // Both requests are queued before either is awaited, and the download still returns
            // the uploaded bytes, so the upload completed before the download ran.
            Transfer get = File(RequestType.VelranexFtpGet, "/user/users.xml");

            Assert.Equal(TransferState.Completed, put.Wait());
            Assert.Equal(TransferState.Completed, get.Wait());
            Assert.Equal(data, System.IO.File.ReadAllBytes(Path.Combine(_folder, "user", "users.xml")));
            Assert.Equal(data, get.Result.FileData);
            // Each callback reports the state of its own update: in order, the end once.
            TransferState send = TransferState.Transferring, receive = TransferState.Receiving;
            // The upload reports Initiating, six Transferring updates and Completed. The
            // download's first two callbacks report Transferring before its own Initiating, as the
            // expected sequence records.
            Assert.Equal(new[] { TransferState.Initiating, send, send, send, send, send, send, TransferState.Completed }, put.States);
            Assert.Equal(new[] { send, send, TransferState.Initiating, receive, receive, receive, TransferState.Completed }, get.States);
        }

        [Fact]
        public void UpgradeUploadArrivesOnTheUpgradePort()
        {
            byte[] image = { 1, 2, 3, 4, 5 };
            // Upgrade files land in the "upgrade" subfolder, not under "user".
            Assert.Equal(TransferState.Completed, File(RequestType.VelranexFtpUpgrade, "image.bin", image).Wait());
            Assert.Equal(image, System.IO.File.ReadAllBytes(Path.Combine(_folder, "upgrade", "image.bin")));
        }

        [Fact]
        public void CommandIsAcknowledged()
        {
            Transfer cmd = new Transfer(new RequestArguments("127.0.0.1", RequestType.VelranexFtpCmd, "reboot"));
            Assert.Equal(TransferState.Completed, cmd.Wait());
            // _frame.Commands records each command string the frame received.
            Assert.Equal(new[] { "reboot" }, _frame.Commands);
        }

        [Fact]
        public void CancellingTheRunningTransferLetsTheNextOneRun()
        {
            Transfer put = File(RequestType.VelranexFtpPut, "/user/cancelled.xml", new byte[150000]);
            Transfer next = new Transfer(new RequestArguments("127.0.0.1", RequestType.VelranexFtpCmd, "next"));
            // The upload is cancelled through the adapter registered for this request type. The
            // queued command completing shows the queue moved on.
            DeviceManager.Instance.Adapters[DeviceManager.DeviceType.VelranexFtp].CancelRequest(put);
            Assert.Equal(TransferState.Completed, next.Wait());
        }

        [Fact]
        public void AFailedTransferIsReportedAndTheNextOneStillRuns()
        {
            // Downloading a file the frame lacks ends as Failed, not Error.
            Assert.Equal(TransferState.Failed, File(RequestType.VelranexFtpGet, "/user/none.xml").Wait());
            Transfer empty = File(RequestType.VelranexFtpPut, "/user/empty.xml");
            Assert.Equal(TransferState.Failed, empty.Wait());
            // Null data ends as Failed with this message.
            Assert.Equal("Empty file name or data.", empty.Result.TransferMessage);
            Assert.Equal(TransferState.Completed, new Transfer(new RequestArguments("127.0.0.1", RequestType.VelranexFtpCmd, "next")).Wait());

            // A frame that closes the connection unanswered ends the transfer.
            var closing = new TcpListener(IPAddress.Parse("127.0.0.2"), 4518);
            // This listener accepts one connection and closes it at once without sending anything.
            closing.Start();
            closing.BeginAcceptSocket(r => closing.EndAcceptSocket(r).Close(), null);
            try
            {
                var fto = new FileTransferObject { Filename = "/user/users.xml" };
                // A connection closed with no answer ends the transfer as Error.
                Assert.Equal(TransferState.Error, new Transfer(new RequestArguments("127.0.0.2", RequestType.VelranexFtpGet, fto)).Wait());
            }
            finally
            {
                // Stopping in finally frees port 4518 even when the assertion fails.
                closing.Stop();
            }
        }
    }
}
