// Stand-in for the frame's file-transfer service, written from the client's VelranexFtpRequest:
// TCP 4518 for files and commands, 4519 for upgrade images. One connection per request; records of
// a 4-byte ASCII key, a 4-byte big-endian length and the value. Each record is answered with
// "Ack\0"; "FGet" is answered with "Size", "Data" blocks and "Ack\0", or "Nack" when the file is
// missing; Ack and Nack carry the answered record's key (the client takes no record without a
// value). Files put are stored under FileFolder (upgrade images under FileFolder/upgrade), files
// got are served from there; commands are kept in Commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Frame
{
    public sealed partial class FrameStandIn
    {
        private const int FilePort = 4518;
        private const int UpgradePort = 4519;
        private const int BlockSize = 0x10000;
        private readonly List<TcpListener> _fileListeners = new List<TcpListener>();
        private readonly List<string> _commands = new List<string>();

        public IList<string> Commands
        {
            get { lock (_commands) return _commands.ToArray(); }
        }

        partial void StartFileTransfer()
        {
            ListenForFiles(FilePort, FileFolder);
            ListenForFiles(UpgradePort, Path.Combine(FileFolder, "upgrade"));
        }

        partial void StopFileTransfer()
        {
            foreach (TcpListener listener in _fileListeners)
                listener.Stop();
            _fileListeners.Clear();
        }

        private void ListenForFiles(int port, string folder)
        {
            TcpListener listener = new TcpListener(Address, port);
            listener.Start();
            _fileListeners.Add(listener);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => ServeFiles(client, folder)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
                catch (InvalidOperationException) { }
            }) { IsBackground = true, Name = "FileTransfer " + port }.Start();
        }

        private void ServeFiles(TcpClient client, string folder)
        {
            string name = null;
            MemoryStream data = null;
            int size = 0;
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte[] header, value;
                    while ((header = ReadRecordPart(stream, 8)) != null && (value = ReadRecordPart(stream, ReadBigEndian(header, 4))) != null)
                    {
                        string key = Encoding.ASCII.GetString(header, 0, 4);
                        string text = Encoding.UTF8.GetString(value);
                        switch (key)
                        {
                            case "Name":
                                name = text;
                                break;
                            case "Size":
                                size = ReadBigEndian(value, 0);
                                data = new MemoryStream();
                                break;
                            case "Data":
                                data.Write(value, 0, value.Length);
                                if (data.Length == size)
                                {
                                    string path = LocalPath(folder, name);
                                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                                    File.WriteAllBytes(path, data.ToArray());
                                }
                                break;
                            case "Cmd\0":
                                lock (_commands) _commands.Add(text);
                                break;
                            case "FGet":
                                string file = LocalPath(folder, text);
                                if (!File.Exists(file))
                                {
                                    WriteRecord(stream, "Nack", Encoding.ASCII.GetBytes(key));
                                    continue;
                                }
                                byte[] bytes = File.ReadAllBytes(file);
                                WriteRecord(stream, "Size", new byte[] { (byte)(bytes.Length >> 24), (byte)(bytes.Length >> 16), (byte)(bytes.Length >> 8), (byte)bytes.Length });
                                for (int offset = 0; offset < bytes.Length; offset += BlockSize)
                                    WriteRecord(stream, "Data", bytes.AsSpan(offset, Math.Min(BlockSize, bytes.Length - offset)).ToArray());
                                break;
                        }
                        WriteRecord(stream, "Ack\0", Encoding.ASCII.GetBytes(key));
                    }
                }
                catch (IOException) { }
            }
        }

        private static string LocalPath(string folder, string name)
        {
            return Path.Combine(folder, name.TrimStart('/'));
        }

        private static int ReadBigEndian(byte[] buffer, int offset)
        {
            return (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3];
        }

        // Null when the client has closed the connection.
        private static byte[] ReadRecordPart(NetworkStream stream, int length)
        {
            byte[] buffer = new byte[length];
            for (int read = 0, n; read < length; read += n)
            {
                if ((n = stream.Read(buffer, read, length - read)) == 0)
                    return null;
            }
            return buffer;
        }

        private static void WriteRecord(NetworkStream stream, string key, byte[] value)
        {
            byte[] record = new byte[8 + value.Length];
            Encoding.ASCII.GetBytes(key, 0, 4, record, 0);
            record[4] = (byte)(value.Length >> 24);
            record[5] = (byte)(value.Length >> 16);
            record[6] = (byte)(value.Length >> 8);
            record[7] = (byte)value.Length;
            value.CopyTo(record, 8);
            stream.Write(record, 0, record.Length);
        }
    }
}
