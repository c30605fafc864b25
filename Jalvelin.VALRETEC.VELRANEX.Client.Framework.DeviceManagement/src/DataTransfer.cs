using System;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// Class to hold connection data
    /// </summary>
    public class ConnectionObject
    {
        /// <summary>
        /// Current transfer state
        /// </summary>
        public TransferState State { get; set; }
        /// <summary>
        /// TCP Socket
        /// </summary>
        public Socket Socket { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ConnectionObject()
        {
            // A new connection has no socket and starts in state None.
            this.State = TransferState.None;
            this.Socket = null;
        }

    }

    /// <summary>
    /// Class to hold command data
    /// </summary>
    public class CommandObject
    {
        /// <summary>
        /// AMP Command
        /// </summary>
        public string Command { get; set; }
        /// <summary>
        /// Connection used to transmit command
        /// </summary>
        public ConnectionObject Connection { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public CommandObject()
        {
            // Command and Connection stay null until the caller assigns them.
            this.Command = null;
            this.Connection = null;
        }
    }

    /// <summary>
    /// Class to hold a remote file entry.
    /// </summary>
    public class RemoteItem
    {
        /// <summary>
        /// Type of remote file
        /// </summary>
        public FileType RemoteFileType { get; set; }
        /// <summary>
        /// Name of remote file
        /// </summary>
        public string RemoteFileName { get; set; }
    }

    /// <summary>
    /// Class to hold transfer data.
    /// </summary>
    public class FileTransferObject
    {
        /// <summary>
        /// Filename to transfer
        /// </summary>
        public string Filename { get; set; }
        /// <summary>
        /// Data to transmit
        /// </summary>
        public byte[] FileData { get; set; }
        /// <summary>
        /// File Size
        /// </summary>
        public int FileSize { get; set; }
        /// <summary>
        /// Progress of Transfer
        /// </summary>
        public int Progress { get; set; }
        /// <summary>
        /// State of transfer
        /// </summary>
        public TransferState State { get; set; }
        /// <summary>
        /// Status message of Transfer
        /// </summary>
        public string TransferMessage { get; set; }
        /// <summary>
        /// Connection data
        /// </summary>
        public ConnectionObject Connection { get; set; }
        /// <summary>
        /// Cancel Manual Event
        /// </summary>
        public ManualResetEvent CancelManualEvent { get; set; }

        /// <summary>
        /// Entries in a remote file listing. Always starts as an empty list, never null.
        /// </summary>
        public List<RemoteItem> RemoteItems { get; set; }

        /// <summary>
        /// Starts with permission to upload, download and delete files.
        /// </summary>
        public FileAccessRight AccessRight { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public FileTransferObject()
        {
            // FileData and CancelManualEvent start as null, so code that uses them must check
            // first. FileSize and Progress are not kept in step with FileData.
            this.FileData = null;
            this.Filename = "";
            this.FileSize = 0;
            this.Progress = 0;
            this.State = TransferState.None;
            this.TransferMessage = "";
            this.Connection = null;
            this.RemoteItems = new List<RemoteItem>();
            this.AccessRight = FileAccessRight.UploadDownloadDeleteFile;
            this.CancelManualEvent = null;
        }
    }
}
