// Stand-in for the frame's CCSP side (the frame controller's control port): it listens on
// Address:4517 and answers the client's requests from the in-memory frame (CcspFrame). A request
// is a transaction fragment, an object identifier, a command and payloads up to the end marker
// (a payload with property 0). Query answers the object's properties, Invoke the invoke's list,
// Assign/Adjust change the value, answer the object and then push the changed value unsolicited
// (transaction 0). An invoke that changes values (preset load, preset write, factory recall)
// pushes each changed value to every client, and so does Change, with which a test changes the
// frame (an alarm turning active or clear). An unknown object or invoke is answered with an error
// fragment. Answers are built with the client's own CcspEncoder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp;

namespace Frame
{
    public sealed partial class FrameStandIn
    {
        public const int CcspPort = 4517;

        private TcpListener _ccspListener;
        private readonly List<TcpClient> _ccspClients = new List<TcpClient>();

        public CcspFrame Ccsp { get; private set; }

        partial void StartCcsp()
        {
            Ccsp = new CcspFrame();
            _ccspListener = new TcpListener(Address, CcspPort);
            _ccspListener.Start();
            new Thread(AcceptCcsp) { IsBackground = true, Name = "Frame CCSP" }.Start();
        }

        partial void StopCcsp()
        {
            if (_ccspListener != null)
            {
                _ccspListener.Stop();
            }
            lock (_ccspClients)
            {
                foreach (TcpClient client in _ccspClients)
                {
                    client.Close();
                }
                _ccspClients.Clear();
            }
        }

        private void AcceptCcsp()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _ccspListener.AcceptTcpClient();
                    lock (_ccspClients)
                    {
                        _ccspClients.Add(client);
                    }
                    new Thread(() => ServeCcsp(client)) { IsBackground = true, Name = "Frame CCSP client" }.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void ServeCcsp(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            int txn = 0;
            int[] oid = null;
            CmdType? command = null;
            List<KeyValuePair<PropType, object>> payloads = new List<KeyValuePair<PropType, object>>();
            try
            {
                while (true)
                {
                    byte[] header = ReadExactly(stream, 4);
                    object value = ReadValue(stream, header[2], header[3]);
                    switch ((MsgType)header[1])
                    {
                        case MsgType.Transaction: txn = (int)value; break;
                        case MsgType.Object: oid = (int[])value; break;
                        case MsgType.Command: command = (CmdType)header[2]; payloads.Clear(); break;
                        case MsgType.Payload:
                            if (header[2] != 0)
                            {
                                payloads.Add(new KeyValuePair<PropType, object>((PropType)header[2], value));
                            }
                            else if (command != null && oid != null)
                            {
                                Answer(stream, txn, oid, command.Value, payloads);
                                command = null;
                            }
                            break;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            client.Close();
        }

        private void Answer(NetworkStream stream, int txn, int[] oid, CmdType command, List<KeyValuePair<PropType, object>> payloads)
        {
            string id = String.Join(".", oid);
            PropType property = payloads.Count > 0 ? payloads[0].Key : PropType.NULL;
            switch (command)
            {
                case CmdType.Query:
                    Dictionary<PropType, object> properties = Ccsp.Query(id);
                    if (properties != null && property != PropType.NULL)
                    {
                        properties = properties.Where(p => p.Key == property).ToDictionary(p => p.Key, p => p.Value);
                    }
                    Write(stream, Reply(txn, oid, CmdType.Response, properties));
                    break;

                case CmdType.Invoke:
                    List<string> changed = new List<string>();
                    byte[][] list = Ccsp.Call(id, property, payloads.Count > 0 ? payloads[0].Value as byte[][] : null, changed);
                    Write(stream, Reply(txn, oid, CmdType.InvokeResponse,
                        list == null ? null : new Dictionary<PropType, object> { { property, list } }));
                    changed.ForEach(o => Push(o, Ccsp.Query(o).ContainsKey(PropType.INTVALUE) ? PropType.INTVALUE : PropType.STRVALUE));
                    break;

                case CmdType.Assign:
                case CmdType.Adjust:
                    object value = payloads.Count > 0 ? payloads[0].Value : null;
                    if (!Ccsp.Set(id, property, value, command == CmdType.Adjust))
                    {
                        Write(stream, Reply(txn, oid, CmdType.Response, null));
                        break;
                    }
                    Write(stream, Reply(txn, oid, CmdType.Response, Ccsp.Query(id)));
                    Dictionary<PropType, object> current = Ccsp.Query(id);
                    Write(stream, Reply(0, oid, CmdType.Status, new Dictionary<PropType, object> { { PropType.OBJTYPE, current[PropType.OBJTYPE] }, { property, current[property] } }));
                    break;

                default:
                    Write(stream, Reply(txn, oid, CmdType.Response, null));
                    break;
            }
        }

        /// <summary>
        /// Changes one property of an object on the frame and pushes it to every client.
        /// </summary>
        public void Change(string oid, PropType property, object value)
        {
            Ccsp.Set(oid, property, value, false);
            Push(oid, property);
        }

        private void Push(string oid, PropType property)
        {
            Dictionary<PropType, object> current = Ccsp.Query(oid);
            byte[] data = Reply(0, oid.Split('.').Select(Int32.Parse).ToArray(), CmdType.Status,
                new Dictionary<PropType, object> { { PropType.OBJTYPE, current[PropType.OBJTYPE] }, { property, current[property] } });
            lock (_ccspClients)
            {
                foreach (TcpClient client in _ccspClients)
                {
                    try
                    {
                        Write(client.GetStream(), data);
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// One answer: transaction, identifier, command, the properties (or, for null, an error
        /// fragment) and the end marker.
        /// </summary>
        private static byte[] Reply(int txn, int[] oid, CmdType command, Dictionary<PropType, object> properties)
        {
            List<byte> packet = new List<byte>();
            packet.AddRange(CcspEncoder.TransactionPacket(txn));
            packet.AddRange(CcspEncoder.IdentifierPacket(oid));
            packet.AddRange(CcspEncoder.CommandPacket(command));
            if (properties == null)
            {
                packet.AddRange(ErrorPacket(1, "No such object or property"));
            }
            else
            {
                foreach (KeyValuePair<PropType, object> p in properties)
                {
                    packet.AddRange(CcspEncoder.PayloadPacket(p.Key, p.Value));
                }
            }
            packet.AddRange(CcspEncoder.PayloadPacket(PropType.NULL));
            return packet.ToArray();
        }

        /// <summary>
        /// An error fragment: the Error category with the error code in the property byte and a
        /// text.
        /// </summary>
        public static byte[] ErrorPacket(byte code, string text)
        {
            byte[] packet = CcspEncoder.PayloadPacket(PropType.NULL, text);
            packet[1] = (byte)MsgType.Error;
            packet[2] = code;
            return packet;
        }

        private static void Write(NetworkStream stream, byte[] data)
        {
            lock (stream)
            {
                stream.Write(data, 0, data.Length);
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] data = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = stream.Read(data, read, count - read);
                if (n <= 0)
                {
                    throw new IOException("closed");
                }
                read += n;
            }
            return data;
        }

        private static int Number(byte[] data, int offset, int size)
        {
            return size == 2 ? (short)((data[offset] << 8) | data[offset + 1])
                : (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }

        /// <summary>
        /// The value after a header, by its data type (see DataType): numbers, lists of numbers,
        /// a string, or a list of strings (byte arrays from property 0x60 up).
        /// </summary>
        private static object ReadValue(Stream stream, byte property, byte type)
        {
            switch ((DataType)type)
            {
                case DataType.Int16: return Number(ReadExactly(stream, 2), 0, 2);
                case DataType.Int32: return Number(ReadExactly(stream, 4), 0, 4);
                case DataType.String: return Encoding.UTF8.GetString(ReadExactly(stream, Number(ReadExactly(stream, 2), 0, 2) & 0xffff));
                case DataType.Int16List:
                case DataType.Int32List:
                    int size = type == (byte)DataType.Int16List ? 2 : 4;
                    int count = Number(ReadExactly(stream, 2), 0, 2) & 0xffff;
                    byte[] data = ReadExactly(stream, count * size);
                    return Enumerable.Range(0, count).Select(i => Number(data, i * size, size)).ToArray();
                case DataType.StringList:
                    int items = Number(ReadExactly(stream, 2), 0, 2) & 0xffff;
                    return Enumerable.Range(0, items).Select(i => ReadExactly(stream, Number(ReadExactly(stream, 2), 0, 2) & 0xffff)).ToArray();
                default: return null;
            }
        }
    }
}
