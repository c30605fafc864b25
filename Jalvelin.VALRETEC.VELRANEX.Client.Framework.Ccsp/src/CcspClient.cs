namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
    using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;

    /// <summary>
    /// Owns the TCP connection to the frame controller. Each Send goes out as one transaction
    /// (transaction, identifier, command, payload, end marker); replies are read by CcspParser on
    /// a worker thread and handed to the callback of their transaction with the uri it was sent
    /// with. Anything else the frame sends raises PropertyChanged.
    /// </summary>
    public class CcspClient
    {
        private int _port;
        private string _uri;
        private TcpClient _tcpClient;
        private NetworkStream _stream;
        private CcspParser _parser = new CcspParser(0x10000 + 16);
        private int _lastTransactionId;
        private object _sendLock = new object();
        /// <summary>
        /// Outstanding transactions: the uri each was sent with and its callback.
        /// </summary>
        private Dictionary<int, KeyValuePair<string, OnPropertyChange>> _transactions = new Dictionary<int, KeyValuePair<string, OnPropertyChange>>();

        public event OnConnectionStatusChanged ConnectionStatusChanged;
        public event OnPropertyChange PropertyChanged;

        public CcspClient(int port)
        {
            _port = port;
            _parser.Updated += OnUpdated;
        }

        /// <summary>
        /// Connects to the host named by the uri's part before ':'. The result is reported through
        /// ConnectionStatusChanged with the same uri, from a worker thread.
        /// </summary>
        public void Connect(string uri)
        {
            _uri = uri;
            Thread reader = new Thread(() => Run(uri)) { IsBackground = true, Name = "CcspClient" };
            reader.Start();
        }

        /// <summary>
        /// A new transaction id: never zero, and not one still waiting for its reply.
        /// </summary>
        public int NewTransactionId()
        {
            lock (_transactions)
            {
                do
                {
                    _lastTransactionId = _lastTransactionId == Int32.MaxValue ? 1 : _lastTransactionId + 1;
                }
                while (_transactions.ContainsKey(_lastTransactionId));
                return _lastTransactionId;
            }
        }

        /// <summary>
        /// Sends one command for the object uriParts[1] (dotted object id) and registers the
        /// callback for its reply. False when not connected or the write fails.
        /// </summary>
        public bool Send(int transactionId, string[] uriParts, CmdType command, PropType property, object value, OnPropertyChange callback)
        {
            NetworkStream stream = _stream;
            if (stream == null || uriParts == null || uriParts.Length < 2)
            {
                return false;
            }

            int[] oid = uriParts[1].Split('.').Select(s => Int32.Parse(s)).ToArray();
            List<byte> packet = new List<byte>();
            packet.AddRange(CcspEncoder.TransactionPacket(transactionId));
            packet.AddRange(CcspEncoder.IdentifierPacket(oid));
            packet.AddRange(CcspEncoder.CommandPacket(command));
            packet.AddRange(CcspEncoder.PayloadPacket(property, value));
            packet.AddRange(CcspEncoder.PayloadPacket(PropType.NULL));

            lock (_transactions)
            {
                _transactions[transactionId] = new KeyValuePair<string, OnPropertyChange>(String.Join(":", uriParts), callback);
            }

            try
            {
                lock (_sendLock)
                {
                    stream.Write(packet.ToArray(), 0, packet.Count);
                }
            }
            catch (Exception e)
            {
                lock (_transactions)
                {
                    _transactions.Remove(transactionId);
                }
                Log.Write(LogDictionary.Category.Ccsp, String.Format("CcspClient:Send()-> {0}", e.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closes the connection; replies still outstanding are dropped.
        /// </summary>
        public void Terminate()
        {
            TcpClient client = _tcpClient;
            _tcpClient = null;
            _stream = null;
            lock (_transactions)
            {
                _transactions.Clear();
            }
            if (client != null)
            {
                client.Close();
            }
        }

        public string Dump()
        {
            StringBuilder sb = new StringBuilder(256);
            sb.AppendFormat("Dumping CcspClient\n\tUri: {0}, Port: {1}, Connected: {2}", _uri, _port, _stream != null);
            lock (_transactions)
            {
                sb.AppendFormat("\n\tOutstanding transactions: {0}", _transactions.Count);
            }
            return sb.ToString();
        }

        private void Run(string uri)
        {
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(uri.Split(':')[0], _port);
            }
            catch (SocketException e)
            {
                client.Close();
                RaiseConnectionStatusChanged(uri, false, e.Message);
                return;
            }

            _tcpClient = client;
            _stream = client.GetStream();
            RaiseConnectionStatusChanged(uri, true, "Connected");

            string message = "Connection closed by the frame.";
            try
            {
                int offset, length;
                byte[] buffer = _parser.Reset(out offset, out length);
                while (true)
                {
                    int end = offset + length;
                    for (int position = offset; position < end; )
                    {
                        int read = client.GetStream().Read(buffer, position, end - position);
                        if (read <= 0)
                        {
                            throw new IOException(message);
                        }
                        position += read;
                    }
                    length = end;
                    // Zero means the stream is out of step: start again at the next header.
                    if (_parser.Parse(ref offset, ref length) <= 0)
                    {
                        buffer = _parser.Reset(out offset, out length);
                    }
                }
            }
            catch (LocalSocketException e)
            {
                message = e.Message;
            }
            catch (IOException e)
            {
                message = e.Message;
            }
            catch (ObjectDisposedException)
            {
            }

            client.Close();
            // A Terminate has already let go of this connection, so nothing is reported.
            if (_tcpClient == client)
            {
                _tcpClient = null;
                _stream = null;
                RaiseConnectionStatusChanged(uri, false, message);
            }
        }

        private void RaiseConnectionStatusChanged(string uri, bool isConnected, string message)
        {
            OnConnectionStatusChanged handler = ConnectionStatusChanged;
            if (handler != null)
            {
                handler(uri, isConnected, message);
            }
        }

        /// <summary>
        /// Turns the parser's properties into the dictionary the helpers read and hands it on.
        /// </summary>
        private void OnUpdated(int transactionId, int[] oid, Dictionary<PropType, object> values)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();
            foreach (KeyValuePair<PropType, object> pair in values)
            {
                properties[CcspDictionary.PropToStr(pair.Key)] = pair.Value;
                if (pair.Key == PropType.DEVSTATE && pair.Value is int)
                {
                    properties[BindingDictionary.Device.State] = (DeviceState)(int)pair.Value;
                }
                else if (pair.Key == PropType.PARAMFLAGS && pair.Value is int)
                {
                    int flags = (int)pair.Value;
                    properties[BindingDictionary.Parameter.IsVisible] = (flags & (int)ParamMask.HIDDEN) == 0;
                    properties[BindingDictionary.Parameter.IsEnabled] = (flags & (int)ParamMask.ENABLE) != 0;
                    properties[BindingDictionary.Parameter.IsReadOnly] = (flags & (int)ParamMask.ENABLE) == 0;
                }
                else if (pair.Key == PropType.ALARMFLAGS && pair.Value is int)
                {
                    properties[BindingDictionary.Alarm.Hidden] = ((int)pair.Value & (int)AlarmMask.HIDDEN) != 0;
                }
            }

            KeyValuePair<string, OnPropertyChange> transaction = new KeyValuePair<string, OnPropertyChange>();
            bool known;
            lock (_transactions)
            {
                known = transactionId != 0 && _transactions.TryGetValue(transactionId, out transaction);
                _transactions.Remove(transactionId);
            }

            if (known)
            {
                if (transaction.Value != null)
                {
                    transaction.Value(transaction.Key, new PropertyDictionary(properties), transactionId);
                }
            }
            else
            {
                OnPropertyChange handler = PropertyChanged;
                if (handler != null)
                {
                    string uri = _uri.Split(':')[0] + ":" + String.Join(".", oid ?? new int[0]);
                    handler(uri, new PropertyDictionary(properties), transactionId);
                }
            }
        }
    }
}
