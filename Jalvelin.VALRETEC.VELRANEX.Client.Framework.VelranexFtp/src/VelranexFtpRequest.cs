/*
 * Runs one file upload, file download or command exchange with a server over TCP, using a framed
 * protocol of records that each carry a 4-byte key, a 4-byte big-endian length and a payload. A
 * Begin method stores the request, its id and its callback, then connects. On connect, the builder
 * for the request type queues the records, starting with a reset record, and sends the first one.
 * After each record is fully sent, one response header and its payload are read: "Ack\0" sends the
 * next queued record or ends the exchange, "Nack" restarts with a reset, and "Size"/"Data" fill
 * the download buffer. Socket completions are handed to the UI dispatcher, and every state change
 * is written under a lock on the shared FileTransferObject and reported through the callback.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;
using System.Windows;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.VelranexFtp
{
    /// <summary>
    /// Chosen by the Begin method that is called; ConnectCompleted switches on it to pick the
    /// record builder, and None builds nothing.
    /// </summary>
    public enum TransferType
    {
        None = 0,
        Put = 1,
        Get = 2,
        Cmd = 3
    }

    /// <summary>
    /// Receives the id passed to the Begin method and the same FileTransferObject instance each
    /// time, mutated in place; it is invoked while that object is locked.
    /// </summary>
    public delegate void OnVelranexFtpUpdate(int requestId, FileTransferObject response);

    public class VelranexFtpRequest
    {

        #region Protocol definition
        /// <summary>
        /// Largest payload of one outgoing "Data" record: 65536 bytes, so a 70000-byte file goes
        /// out as blocks of 65536 and 4464 bytes.
        /// </summary>
        private static int MaxBlockSize = 0x10000;
        /// <summary>
        /// KeySize and LengthSize together give the 8-byte record header used both for sending and
        /// for reading responses.
        /// </summary>
        private static int KeySize = 4;
        private static int LengthSize = 4;
        /// <summary>
        /// Delay in milliseconds before each reconnect attempt, passed to Task.Delay.
        /// </summary>
        private static int ConnectRetryTime = 3000;
        /// <summary>
        /// Number of reconnects after the first failed connect, so at most three connect attempts
        /// are made in total.
        /// </summary>
        private static int ConnectRetries = 2;
        #endregion

        #region Receive Fields
        /// <summary>
        /// Progress of reading one response: None before a header is requested, ReceivingHeader
        /// while the 8 header bytes arrive, ReceivingMessage while the payload arrives.
        /// </summary>
        private enum ReceiveState
        {
            None = 0,
            ReceivingHeader = 1,
            ReceivingMessage = 2
        }

        /// <summary>
        /// Payload length and key of the response currently being read, decoded from its header and
        /// used to size the payload read and to route it.
        /// </summary>
        private int _msgRspSize { get; set; }
        private string _msgRspKey { get; set; }
        #endregion

        #region Member Fields
        private string _uri;
        private int _port;
        private TransferType _type;
        private int _id;
        private int _connectRetryNum;
        /// <summary>
        /// Recreated on every connect attempt; all sends and receives of the current exchange use
        /// it.
        /// </summary>
        private Socket _Socket;
        /// <summary>
        /// Queue of records still to send; the head is the record in flight and is removed only
        /// after it has been sent completely.
        /// </summary>
        private List<KeyLengthValue> _sendData = new List<KeyLengthValue>();
        /// <summary>
        /// Serves both connect and send operations; the shared Completed handler tells them apart
        /// by LastOperation.
        /// </summary>
        private SocketAsyncEventArgs _SocketSendAsync;
        private SocketAsyncEventArgs _SocketReceiveAsync;
        private ReceiveState _ReceiveState;
        /// <summary>
        /// Bytes of the current header or payload received so far; reset at the start of each read.
        /// </summary>
        private int _bytesReceived;
        private Byte[] _ResponseBuffer;
        private FileTransferObject _transferRequestArgs;
        private string _cmdRequest;
        private OnVelranexFtpUpdate _callback;
        #endregion

        #region Constructor
        public VelranexFtpRequest(string uri)
        {
            _uri = uri;
            _type = TransferType.None;
            _id = 0;
            _connectRetryNum = 0;
            _msgRspSize = 0;
            _msgRspKey = string.Empty;
            _cmdRequest = string.Empty;
            _SocketSendAsync = new SocketAsyncEventArgs();
            _SocketSendAsync.Completed += new EventHandler<SocketAsyncEventArgs>(SocketTransferAsync_Completed);
            _SocketReceiveAsync = new SocketAsyncEventArgs();
            _SocketReceiveAsync.Completed += new EventHandler<SocketAsyncEventArgs>(SocketTransferAsync_Completed);
        }
        #endregion

        #region Request Methods
        /// <summary>
        /// Builds the upload sequence Rst, Name, Size, then one Data record per block, and sends
        /// the first record; each later record is sent only after the previous one is acknowledged.
        /// </summary>
        private void PutFile()
        {
            if (_transferRequestArgs == null)
                return;

            // Invalid input is reported as Failed through the callback without sending anything.
            if (_transferRequestArgs.FileData == null || string.IsNullOrEmpty(_transferRequestArgs.Filename) || _transferRequestArgs.FileSize <= 0)
            {
                lock (_transferRequestArgs)
                {
                    _transferRequestArgs.State = TransferState.Failed;
                    _transferRequestArgs.TransferMessage = "Empty file name or data.";
                    if (_callback != null)
                        _callback(_id, _transferRequestArgs);
                }
                return;
            }

            _sendData.Clear();
            lock (_transferRequestArgs)
            {
                // Total encoded size of the records after Rst, reported in TransferMessage. For a
                // 5-byte name and a 70000-byte file: 13 + 12 + 65544 + 4472 = 70041.
                int dataSize = 0;

                //add ResetTransferData
                KeyLengthValue resetTransfer = new KeyLengthValue();
                // A reset record has zero length and no value; Send writes only its 8-byte header.
                resetTransfer.Key = "Rst";
                resetTransfer.Length = 0;
                resetTransfer.Value = null;
                _sendData.Add(resetTransfer);

                // add filename
                KeyLengthValue filename = new KeyLengthValue();
                filename.Key = "Name";
                // Length is the UTF-8 byte count and not the character count, so multi-byte names
                // are framed correctly.
                filename.Length = Encoding.UTF8.GetByteCount(_transferRequestArgs.Filename);
                filename.Value = Encoding.UTF8.GetBytes(_transferRequestArgs.Filename);
                _sendData.Add(filename);
                dataSize += KeySize;
                dataSize += LengthSize;
                dataSize += filename.Length;

                // add size
                KeyLengthValue fileSize = new KeyLengthValue();
                fileSize.Key = "Size";
                fileSize.Length = 4;
                fileSize.Value = new byte[4];
                // Big-endian encoding of the file size: 70000 (0x00011170) becomes 00 01 11 70.
                fileSize.Value[0] = (Byte)((_transferRequestArgs.FileSize & 0xFF000000) >> 24);
                fileSize.Value[1] = (Byte)((_transferRequestArgs.FileSize & 0xFF0000) >> 16);
                fileSize.Value[2] = (Byte)((_transferRequestArgs.FileSize & 0xFF00) >> 8);
                fileSize.Value[3] = (Byte)((_transferRequestArgs.FileSize & 0xFF));
                _sendData.Add(fileSize);
                dataSize += KeySize;
                dataSize += LengthSize;
                dataSize += 4;

                //add file data
                int length = _transferRequestArgs.FileSize;
                // Slices FileData into blocks of at most MaxBlockSize; FileSize - length is the
                // offset of the next unsent byte. For 70000 bytes the offsets are 0 and 65536.
                while (length > 0)
                {
                    KeyLengthValue data = new KeyLengthValue();
                    data.Key = "Data";
                    int packageSize = length < MaxBlockSize ? length : MaxBlockSize;
                    byte[] payload = new byte[packageSize];
                    Array.Copy(_transferRequestArgs.FileData, _transferRequestArgs.FileSize - length, payload, 0, packageSize);
                    data.Length = packageSize;
                    data.Value = payload;
                    _sendData.Add(data);
                    dataSize += KeySize;
                    dataSize += LengthSize;
                    dataSize += packageSize;
                    length -= packageSize;
                }
                // Progress is set back to 0 here so that it counts only the bytes reported by
                // ProcessSend from now on.
                _transferRequestArgs.State = TransferState.Initiating;
                _transferRequestArgs.Progress = 0;
                _transferRequestArgs.TransferMessage = string.Format("{0}", dataSize);
                if (_callback != null)
                    _callback(_id, _transferRequestArgs);
            }

            Send();
        }

        /// <summary>
        /// Builds the download request Rst then "FGet" carrying the file name; the server's Size
        /// and Data responses then fill FileData in ReceiveComplete.
        /// </summary>
        private void GetFile()
        {
            if (_transferRequestArgs == null)
                return;

            if (string.IsNullOrEmpty(_transferRequestArgs.Filename))
            {
                lock (_transferRequestArgs)
                {
                    _transferRequestArgs.State = TransferState.Failed;
                    _transferRequestArgs.TransferMessage = "Empty file name.";
                    if (_callback != null)
                        _callback(_id, _transferRequestArgs);
                }
                return;
            }

            _sendData.Clear();
            lock (_transferRequestArgs)
            {
                //add ResetTransferData
                KeyLengthValue resetTransfer = new KeyLengthValue();
                resetTransfer.Key = "Rst";
                resetTransfer.Length = 0;
                resetTransfer.Value = null;
                _sendData.Add(resetTransfer);

                // add filename
                KeyLengthValue filename = new KeyLengthValue();
                filename.Key = "FGet";
                filename.Length = Encoding.UTF8.GetByteCount(_transferRequestArgs.Filename);
                filename.Value = Encoding.UTF8.GetBytes(_transferRequestArgs.Filename);
                _sendData.Add(filename);
            }

            Send();
        }

        /// <summary>
        /// Builds Rst then a "Cmd" record whose payload is the UTF-8 command text, and starts
        /// sending.
        /// </summary>
        private void SendCmd()
        {
            if (_transferRequestArgs == null)
                return;

            if (string.IsNullOrEmpty(_cmdRequest))
            {
                lock (_transferRequestArgs)
                {
                    _transferRequestArgs.State = TransferState.Failed;
                    _transferRequestArgs.TransferMessage = "No command sent";
                    if (_callback != null)
                        _callback(_id, _transferRequestArgs);
                }
                // The socket is already connected at this point, so it is closed here because no
                // request will follow.
                _Socket.Close();
                return;
            }

            _sendData.Clear();
            lock (_transferRequestArgs)
            {
                //add ResetTransferData
                KeyLengthValue resetTransfer = new KeyLengthValue();
                resetTransfer.Key = "Rst";
                resetTransfer.Length = 0;
                resetTransfer.Value = null;
                _sendData.Add(resetTransfer);

                // add command
                KeyLengthValue filename = new KeyLengthValue();
                filename.Key = "Cmd";
                filename.Length = Encoding.UTF8.GetByteCount(_cmdRequest);
                filename.Value = Encoding.UTF8.GetBytes(_cmdRequest);
                _sendData.Add(filename);
            }

            Send();
        }

        /// <summary>
        /// Used after a "Nack": drops all queued records and sends a lone reset. When that reset is
        /// acknowledged the queue is empty and the key is "Rst", so ReceiveComplete reports the
        /// exchange as failed.
        /// </summary>
        private void ResetTransferData()
        {
            _sendData.Clear();
            KeyLengthValue resetTransfer = new KeyLengthValue();
            resetTransfer.Key = "Rst";
            resetTransfer.Length = 0;
            resetTransfer.Value = null;
            _sendData.Add(resetTransfer);

            Send();
        }

        /// <summary>
        /// Starts a command exchange; the command's state is reported through a FileTransferObject
        /// created here and not supplied by the caller.
        /// </summary>
        public void BeginCmd(int id, int port, string request, OnVelranexFtpUpdate callback)
        {
            _type = TransferType.Cmd;
            _id = id;
            _port = port;
            _transferRequestArgs = new FileTransferObject();
            _cmdRequest = request;
            _callback = callback;
            _connectRetryNum = 0;
            if(_transferRequestArgs == null)
                return;

            // Connect returns null only when no host is set, which is reported at once as a
            // connection failure.
            if (Connect() == null)
                ConnectFail();


        }
        public void BeginGetFile(int id, int port, FileTransferObject request, OnVelranexFtpUpdate callback)
        {
            _type = TransferType.Get;
            _id = id;
            _port = port;
            _transferRequestArgs = request;
            _callback = callback;
            _connectRetryNum = 0;
            if (_transferRequestArgs == null)
                return;

            if (Connect() == null)
                ConnectFail();
            
        }
        public void BeginPutFile(int id, int port, FileTransferObject request, OnVelranexFtpUpdate callback)
        {
            _type = TransferType.Put;
            _id = id;
            _port = port;
            _transferRequestArgs = request;
            _callback = callback;
            _connectRetryNum = 0;
            if (_transferRequestArgs == null)
                return;

            if (Connect() == null)
                ConnectFail();
            
        }
        #endregion

        #region Socket Communication
        /// <summary>
        /// Shared completion handler for both event-args objects; work is posted to the dispatcher
        /// so all state changes run there, one after another.
        /// </summary>
        void SocketTransferAsync_Completed(object sender, SocketAsyncEventArgs e)
        {
            //switch to UI thread
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                switch (e.LastOperation)
                {
                    case SocketAsyncOperation.Connect:
                        ConnectCompleted(e);
                        break;
                    case SocketAsyncOperation.Send:
                        ProcessSend(e);
                        break;
                    case SocketAsyncOperation.Receive:
                        ProcessReceive(e);
                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Creates a new IPv4 TCP socket and starts connecting to host and port. When ConnectAsync
        /// finishes synchronously no Completed event is raised, so the result is processed
        /// directly.
        /// </summary>
        private Socket Connect()
        {
            if (_uri == null || string.IsNullOrEmpty(_uri))
                return null;

            _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            DnsEndPoint endpoint = new DnsEndPoint(_uri, _port, AddressFamily.InterNetwork);
            _SocketSendAsync.RemoteEndPoint = endpoint;
            if (!_Socket.ConnectAsync(_SocketSendAsync))
            {
                // Method is sync. Manually call completed event
                ConnectCompleted(_SocketSendAsync);
            }
            return _Socket;
        }

        /// <summary>
        /// Posted to the dispatcher, so the retry count is raised only after the calling
        /// ConnectCompleted has returned. While retries remain, reports Queued with the retry
        /// number, waits ConnectRetryTime, then closes the old socket and connects again on the
        /// dispatcher.
        /// </summary>
        private void RetryConnect()
        {
            // Switch to UI thread
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (_connectRetryNum < ConnectRetries)
                {
                    ++_connectRetryNum;
                    lock (_transferRequestArgs)
                    {
                        _transferRequestArgs.State = TransferState.Queued;
                        _transferRequestArgs.TransferMessage = string.Format("Connecting to server (Retry {0}) ...", _connectRetryNum);
                        if (_callback != null)
                            _callback(_id, _transferRequestArgs);
                    }
                    System.Threading.Tasks.Task.Delay(ConnectRetryTime).ContinueWith(t => Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        _Socket.Close();
                        Connect();
                    }));
                }
            });
        }

        /// <summary>
        /// On success, runs the record builder for the request type, which queues the records and
        /// sends the first one.
        /// </summary>
        private void ConnectCompleted(SocketAsyncEventArgs e)
        {
            if (e.SocketError != SocketError.Success)
            {
                RetryConnect();
                // Compares the count as it was before the posted retry increments it. Trace:
                // failures at counts 0 and 1 schedule retries 1 and 2; a failure at count 2 calls
                // ConnectFail, and the posted retry then finds no retries left.
                if (_connectRetryNum == ConnectRetries)
                    ConnectFail();

                return;
            }

            lock (_transferRequestArgs)
            {
                switch (_type)
                {
                    case TransferType.Put:
                        PutFile();
                        break;
                    case TransferType.Get:
                        GetFile();
                        break;
                    case TransferType.Cmd:
                        SendCmd();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Marks the transfer Error, logs the endpoint, notifies the callback and closes the
        /// socket.
        /// </summary>
        private void ConnectFail()
        {
            lock (_transferRequestArgs)
            {
                _transferRequestArgs.State = TransferState.Error;
                _transferRequestArgs.TransferMessage = "Failed to connect to server.";
                if (Log.CanWrite(LogDictionary.Category.Error))
                    Log.Write(LogDictionary.Category.Error, "Failed to connect to server: " + _uri + ":" + _port);

                if (_callback != null)
                    _callback(_id, _transferRequestArgs);

                _Socket.Close();
            }
        }

        /// <summary>
        /// Encodes the record at the head of the queue into one buffer and sends it; the record
        /// stays queued until ProcessSend confirms the whole buffer was sent.
        /// </summary>
        private void Send()
        {
            if (_sendData == null || _sendData.Count <= 0)
                return;

            KeyLengthValue data = _sendData[0];
            int length = KeySize + LengthSize + data.Length;
            Byte[] buffer = new Byte[length];
            Byte[] keyBytes = Encoding.UTF8.GetBytes(data.Key);

            // Keys longer than 4 bytes are cut off. Shorter keys such as "Rst" or "Cmd" keep the
            // zero bytes of the new buffer as padding.
            for (int i = 0; i < keyBytes.Length; ++i)
            {
                if (i == KeySize)
                    break;

                buffer[i] = keyBytes[i];
            }

            // Length written big-endian after the key: a 65536-byte block gives 00 01 00 00.
            int p = KeySize;
            buffer[p++] = (Byte)((data.Length & 0xFF000000) >> 24);
            buffer[p++] = (Byte)((data.Length & 0xFF0000) >> 16);
            buffer[p++] = (Byte)((data.Length & 0xFF00) >> 8);
            buffer[p++] = (Byte)((data.Length & 0xFF));

            // Copies exactly Length bytes, so Value must hold at least Length bytes; a zero-length
            // record never touches Value.
            for (int i = 0; i < data.Length; ++i)
            {
                buffer[p] = data.Value[i];
                ++p;
            }

            _SocketSendAsync.SetBuffer(buffer, 0, length);
            // The key travels with the operation so the response read and the failure handlers
            // know which request was answered.
            _SocketSendAsync.UserToken = data.Key;

            if (!_Socket.SendAsync(_SocketSendAsync))
            {
                ProcessSend(_SocketSendAsync);
            }
        }

        /// <summary>
        /// Completes one record send. A partial send is resumed from where it stopped; a full send
        /// adds to Progress, dequeues the record and starts reading the server's answer.
        /// </summary>
        private void ProcessSend(SocketAsyncEventArgs e)
        {
            if (e.SocketError != SocketError.Success)
            {
                SendFailed(e);
                return;
            }

            // Example: with Offset 0 and Count 100, a first send of 60 bytes resets the window to
            // offset 60, count 40 and sends again.
            if (e.BytesTransferred < e.Count)
            {
                int offset = e.Offset;
                e.SetBuffer(offset + e.BytesTransferred, e.Count - e.BytesTransferred);
                if (!_Socket.SendAsync(e))
                {
                    ProcessSend(e);
                }
            }
            else
            {
                lock (_transferRequestArgs)
                {
                    _transferRequestArgs.State = TransferState.Transferring;
                    _transferRequestArgs.Progress += e.BytesTransferred;
                    if (_callback != null)
                        _callback(_id, _transferRequestArgs);
                }

                // Dequeued before the response is read, so when an "Ack\0" arrives the head of the
                // queue is already the next record to send.
                _sendData.RemoveAt(0);
                Receive((String)e.UserToken);
                e.SetBuffer(null, 0, 0);
                e.UserToken = null;
            }
        }

        /// <summary>
        /// The failed record is still queued here, so a failed "Rst" send is reported as Error.
        /// When called from ReceiveComplete for an acknowledged lone reset, the queue is empty and
        /// the state becomes Failed.
        /// </summary>
        private void SendFailed(SocketAsyncEventArgs e)
        {
            lock (_transferRequestArgs)
            {
                string key = (String)e.UserToken;
                if (key == "Rst" && _sendData.Count > 0)
                {
                    _transferRequestArgs.State = TransferState.Error;
                }
                else
                {
                    _transferRequestArgs.State = TransferState.Failed;
                }
                _transferRequestArgs.TransferMessage = "Failed to send request.";
                if (Log.CanWrite(LogDictionary.Category.Error))
                    Log.Write(LogDictionary.Category.Error, "Failed to send request to server: " + _uri + ":" + _port);

                if (_callback != null)
                    _callback(_id, _transferRequestArgs);
            }
            _Socket.Close();
            e.SetBuffer(null, 0, 0);
            e.UserToken = null;
        }

        /// <summary>
        /// Starts the next read phase: from None it reads the 8-byte header, and from
        /// ReceivingHeader it reads a payload of the size that header announced.
        /// </summary>
        private void Receive(String key)
        {
            _bytesReceived = 0;
            _SocketReceiveAsync.UserToken = key;
            if (_ReceiveState == ReceiveState.None)
            {
                _ReceiveState = ReceiveState.ReceivingHeader;
                _ResponseBuffer = new Byte[KeySize + LengthSize];
                _SocketReceiveAsync.SetBuffer(_ResponseBuffer, 0, KeySize + LengthSize);
            }
            else if (_ReceiveState == ReceiveState.ReceivingHeader)
            {
                _ReceiveState = ReceiveState.ReceivingMessage;
                _ResponseBuffer = new Byte[_msgRspSize];
                _SocketReceiveAsync.SetBuffer(_ResponseBuffer, 0, _msgRspSize);
            }

            if (!_Socket.ReceiveAsync(_SocketReceiveAsync))
            {
                ProcessReceive(_SocketReceiveAsync);
            }
        }

        /// <summary>
        /// Accumulates received bytes until the current header or payload is complete, re-arming
        /// the read for the remainder, then advances the state machine or hands the finished
        /// response to ReceiveComplete.
        /// </summary>
        private void ProcessReceive(SocketAsyncEventArgs e)
        {
            if (e.SocketError != SocketError.Success)
            {
                ReceiveFailed(e);
                return; 
            }

            // Zero bytes on a successful receive means the server closed the connection, which is
            // treated as a failure.
            if (e.BytesTransferred == 0)
            {
                ReceiveFailed(e);
                return;
            }

            _bytesReceived += e.BytesTransferred;
            if (_ReceiveState == ReceiveState.ReceivingHeader)
            {
                // The header buffer is always 8 bytes: key in bytes 0 to 3, big-endian payload
                // length in bytes 4 to 7.
                if (_bytesReceived == (KeySize + LengthSize))
                {
                    _msgRspKey = Encoding.UTF8.GetString(e.Buffer, 0, KeySize);
                    _msgRspKey.Trim(new char[] { '\0' });
                    byte[] response = new byte[LengthSize];
                    Array.Copy(e.Buffer, KeySize, response, 0, LengthSize);
                    // Reversing turns the big-endian wire order into the byte order BitConverter
                    // reads on a little-endian host: 00 00 00 04 gives 4.
                    Array.Reverse(response);
                    _msgRspSize = System.BitConverter.ToInt32(response, 0);
                    // A zero or negative length is rejected, so every response has to carry at
                    // least one payload byte.
                    if (string.IsNullOrEmpty(_msgRspKey) || _msgRspSize <= 0 || !IsValidResponseHeader())
                    {
                        ReceiveFailed(e);
                        return;
                    }
                    Receive((String)e.UserToken);   //receive payload
                }
                else
                {
                    // Continues filling the header after a short read: after 3 bytes, the window
                    // becomes offset 3, count 5.
                    e.SetBuffer(_bytesReceived, (KeySize + LengthSize) - _bytesReceived);

                    if (!_Socket.ReceiveAsync(e))
                    {
                        ProcessReceive(e);
                    }
                }
            }
            else if (_ReceiveState == ReceiveState.ReceivingMessage)
            {
                if (_bytesReceived == _msgRspSize)
                {
                    // A "Size" payload is checked again here and must decode to a non-negative
                    // file size.
                    if (_msgRspKey == "Size" && ReadResponseSize(e.Buffer, _msgRspSize) < 0)
                    {
                        ReceiveFailed(e);
                        return;
                    }

                    // Reset first, keep e: an Ack or Nack sends the next record, which may re-arm this receive at once.
                    String key = _msgRspKey;
                    _ReceiveState = ReceiveState.None;
                    ReceiveComplete(e);

                    // After an "Ack\0" or "Nack", the next read starts from ProcessSend once the
                    // following record is sent. Other keys such as "Size" and "Data" are followed
                    // at once by a read of the next response header.
                    if (key != "Nack" && key != ("Ack" + (char)0))
                    {
                        Receive((String)e.UserToken); //receive next data if response is not Nack or Ack
                    }
                }
                else
                {
                    e.SetBuffer(_bytesReceived, _msgRspSize - _bytesReceived);

                    if (!_Socket.ReceiveAsync(e))
                    {
                        ProcessReceive(e);
                    }
                }
            }
        }
        
        /// <summary>
        /// Checks a decoded header before its payload is read: a "Size" payload needs at least 4
        /// bytes, and a "Data" payload must fit in the space left in FileData after Progress.
        /// </summary>
        private bool IsValidResponseHeader()
        {
            switch (_msgRspKey)
            {
                case "Size":
                    return _msgRspSize >= LengthSize;
                case "Data":
                    lock (_transferRequestArgs)
                    {
                        Byte[] fileData = _transferRequestArgs.FileData;
                        // Example: FileData of 100000 bytes with Progress 65536 accepts a Data
                        // payload of at most 34464 bytes. Without a buffer, any length passes.
                        return fileData == null || _msgRspSize <= fileData.Length - _transferRequestArgs.Progress;
                    }
                default:
                    return true;
            }
        }

        /// <summary>
        /// Reverses the first length bytes and reads an int from the start of the result. For a
        /// 4-byte payload 00 01 11 70 this gives 70000.
        /// </summary>
        private static int ReadResponseSize(Byte[] buffer, int length)
        {
            Byte[] size = new Byte[length];
            Array.Copy(buffer, 0, size, 0, length);
            Array.Reverse(size);
            return BitConverter.ToInt32(size, 0);
        }

        /// <summary>
        /// The sent record has already been dequeued, so an "Rst" key with records still queued
        /// means the opening reset of an exchange was not answered, which is reported as Error.
        /// Every other failure is Failed. Also closes the socket and clears the receive state so no
        /// half-read header survives.
        /// </summary>
        private void ReceiveFailed(SocketAsyncEventArgs e)
        {
            lock (_transferRequestArgs)
            {
                string key = (String)e.UserToken;
                if (key == "Rst" && _sendData.Count > 0)
                {
                    _transferRequestArgs.State = TransferState.Error;
                }
                else
                {
                    _transferRequestArgs.State = TransferState.Failed;
                }
                _transferRequestArgs.TransferMessage = "Failed to receive response.";
                if (Log.CanWrite(LogDictionary.Category.Error))
                    Log.Write(LogDictionary.Category.Error, "Failed to receive response from server: " + _uri + ":" + _port);

                if (_callback != null)
                    _callback(_id, _transferRequestArgs);
            }
            _Socket.Close();
            _ReceiveState = ReceiveState.None;
            _msgRspKey = string.Empty;
            _msgRspSize = 0;
            e.SetBuffer(null, 0, 0);
            e.UserToken = null;
        }

        /// <summary>
        /// Acts on one complete response. "Size" allocates the download buffer, "Data" appends a
        /// block at Progress, "Nack" restarts, and "Ack\0" sends the next record or finishes the
        /// exchange.
        /// </summary>
        private void ReceiveComplete(SocketAsyncEventArgs e)
        {
            // The failure handlers clear the token, and after that no response is processed.
            if (e.UserToken == null)
                return;

            switch (_msgRspKey)
            {
                case "Size":
                    // Reads only the first 4 bytes of the reversed payload. Allocating FileData
                    // here is what lets later "Data" responses be checked and copied.
                    Byte[] size = new Byte[_msgRspSize];
                    Array.Copy(e.Buffer, 0, size, 0, _msgRspSize);
                    Array.Reverse(size);
                    lock (_transferRequestArgs)
                    {
                        _transferRequestArgs.FileSize = BitConverter.ToInt32(size, 0);
                        _transferRequestArgs.FileData = new Byte[_transferRequestArgs.FileSize];
                        _transferRequestArgs.State = TransferState.Initiating;
                        _transferRequestArgs.Progress = 0;
                        _transferRequestArgs.TransferMessage = string.Format("{0}", _transferRequestArgs.FileSize);
                        if (_callback != null)
                            _callback(_id, _transferRequestArgs);
                    }
                    break;
                case "Data":
                    lock (_transferRequestArgs)
                    {
                        _transferRequestArgs.State = TransferState.Receiving;
                        _transferRequestArgs.TransferMessage = string.Format("{0}", e.BytesTransferred);
                        if (_callback != null)
                            _callback(_id, _transferRequestArgs);
                        // The callback above runs before the copy, so the Progress it sees does
                        // not yet include this block.
                        if (_transferRequestArgs.FileData != null)
                        {
                            Array.Copy(e.Buffer, 0, _transferRequestArgs.FileData, _transferRequestArgs.Progress, _msgRspSize);
                            _transferRequestArgs.Progress += _msgRspSize;
                        }
                    }
                    break;
                // Only "Nack" and "Ack\0" are 4-character keys with special meaning; "Ack" is
                // padded with a zero byte to fill the key field.
                case "Nack":
                    ResetTransferData();
                    break;
                case "Ack\0":
                    // Records remain, so the acknowledged one was not the last and the next record
                    // is sent.
                    if (_sendData.Count > 0)
                    {
                        Send();
                        break;
                    }
                    String key = (String)e.UserToken;
                    // An acknowledged lone reset, as sent after a "Nack", ends the exchange
                    // through SendFailed rather than as Completed.
                    if (key == "Rst")
                    {
                        SendFailed(e);
                        break;
                    }
                    lock (_transferRequestArgs)
                    {
                        _transferRequestArgs.State = TransferState.Completed;
                        _transferRequestArgs.TransferMessage = "Transfer completed.";
                        if (_callback != null)
                            _callback(_id, _transferRequestArgs);
                    }
                    _Socket.Close();
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Nested Class
        /// <summary>
        /// One outgoing protocol record. Send writes the first four UTF-8 bytes of Key, Length
        /// big-endian, then Length bytes of Value; Value may be null only when Length is 0.
        /// </summary>
        private class KeyLengthValue
        {
            public KeyLengthValue()
            {

            }
            public string Key { get; set; }
            public int Length { get; set; }
            public Byte[] Value { get; set; }
        }
        #endregion
    }
}
