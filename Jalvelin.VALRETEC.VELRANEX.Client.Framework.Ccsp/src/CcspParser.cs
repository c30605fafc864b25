/*
 * Parses CCSP packets held in one fixed buffer with a state machine of delegate steps. Reset
 * primes the parser to read a 4-byte header. Each Parse call runs the current step once the caller
 * has filled the buffer up to the expected end, and the step sets the next step and byte count and
 * returns where the next bytes go. The header's data-type byte picks a value step (integer, string
 * or list), after which parsePacket and parsePayload act on the message type. Object and
 * transaction values set the context, command values set cmd, and payload values gather in a
 * property dictionary that is raised through Updated at a terminating payload or a transaction
 * change.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// parses CCSP protocol packet data
    /// </summary>
    public class CcspParser
    {
        /// <summary>
        /// Each packet is written here from offset 0: header in bytes 0-3 and value from byte 4 on.
        /// Its size caps the largest packet that can be parsed.
        /// </summary>
        private byte[] buf = null;
        /// <summary>
        /// Transaction id and object path of the message being gathered. Both are cleared by Reset
        /// and by unrecognised payload message types.
        /// </summary>
        private int txn = 0;
        private int[] obj = null;
        private CmdType? cmd = null;
        /// <summary>
        /// Next parsing step. It is null after a malformed packet, which makes Parse do nothing
        /// until Reset.
        /// </summary>
        private Func<byte[], int, int, int> state = null;
        /// <summary>
        /// Between calls this is the buffer end the caller must reach before the step runs. Inside
        /// a step it holds the byte count the next step needs.
        /// </summary>
        private int count = 0;
        private int index = 0;
        /// <summary>
        /// Start offset of the bytes the pending step will read.
        /// </summary>
        private int lastOffset = 0;
        /// <summary>
        /// Holds list elements while a string or byte-array list is read; index is the next slot to
        /// fill.
        /// </summary>
        private object[] array = null;
        /// <summary>
        /// Properties gathered for the current transaction and object. After each Updated the field
        /// gets a new instance, so the one handed out is not changed by later parsing.
        /// </summary>
        private Dictionary<PropType, object> properties = new Dictionary<PropType, object>();

        /// <summary>
        /// initializes CCSP packet parser
        /// </summary>
        public CcspParser(int bufferSize) { this.buf = new byte[bufferSize]; }

        /// <summary>
        /// returns message content when updated
        /// </summary>
        public event Action<int, int[], Dictionary<PropType, object>> Updated;

        /// <summary>
        /// parses a packet
        /// </summary>
        /// <param name="offset">offset into output buffer</param>
        /// <param name="length">number of bytes that MUST be parsed</param>
        /// <returns>negative if more data is required</returns>
        /// <remarks>
        /// On entry <paramref name="length"/> contains the number of bytes that were
        /// just added to the buffer(s).  On output length will be set to the number of bytes
        /// that MUST be next presented for parsing.
        /// </remarks>
        public int Parse(ref int offset, ref int length)
        {
            // The step runs only when length equals count, the total bytes now in the buffer.
            // Trace after Reset: length 4 runs parseHeader on bytes 0-3. For an Int16 value it
            // returns 4, so offset becomes 4, length 2 and count 6. The next call with length 6
            // runs parseInt16, which returns 0 and sends the next packet back to offset 0 with
            // length 4. A failed step leaves offset -1 and returns 0.
            if (null != this.state && this.count == length)
            {
                offset = this.state(this.buf, this.lastOffset, length - this.lastOffset);
                this.lastOffset = offset;
                length = this.count;
                this.count += offset;
                return offset < 0 ? 0 : 1;
            }
            // With fewer bytes than needed, the negative shortfall is returned. A length beyond
            // count, or no state, returns 0.
            if (null != this.state && length < this.count) return length - this.count;
            return 0;
        }

        /// <summary>
        /// resets parser state
        /// </summary>
        /// <param name="offset">offset into buffer in which to write data to be parsed</param>
        /// <param name="length">number of bytes of data to be parsed</param>
        /// <returns>buffer to be populated with data for next parser invocation</returns>
        public byte[] Reset(out int offset, out int length)
        {
            // Clears transaction and object context but not gathered properties or cmd. The caller
            // must then write 4 header bytes at offset 0 and call Parse.
            this.txn = 0;
            this.obj = null;
            this.state = this.parseHeader;
            this.count = 4;
            this.lastOffset = 0;
            offset = 0;
            length = 4;
            return this.buf;
        }

        /// <summary>
        /// Applies a value according to the message type in byte 1. Payload values are kept only
        /// while both an object and a command are set. Code 0 in byte 2 ends the set and raises
        /// Updated if anything was gathered. Error messages store byte 2 and the value under ERROR
        /// and ERRORDATA without those conditions. Any other type drops transaction and object
        /// context.
        /// </summary>
        private int parsePayload(byte[] buffer, object value)
        {
            switch ((MsgType)buffer[1])
            {
                case MsgType.Payload:
                    if (null != this.obj && null != this.cmd)
                    {
                        if (0 == buffer[2])
                        {
                            if (this.properties.Count > 0)
                            {
                                this.Updated(this.txn, this.obj, this.properties);
                                this.properties = new Dictionary<PropType,object>();
                            }
                        }
                        else this.properties[(PropType)buffer[2]] = value;
                    }
                    break;
                case MsgType.Error:
                    this.properties[PropType.ERROR] = buffer[2];
                    this.properties[PropType.ERRORDATA] = value;
                    break;
                default:
                    this.txn = 0;
                    this.obj = null;
                    break;
            }
            return 0;
        }

        /// <summary>
        /// For Null-typed packets, a Command packet sets cmd from byte 2 while an object is
        /// selected. Status and response commands clear the gathered properties, and unknown codes
        /// leave cmd null. Other message types go to parsePayload with a null value.
        /// </summary>
        private int parsePacket(byte[] buffer)
        {
            switch ((MsgType)buffer[1])
            {
                case MsgType.Command:
                    if (null != this.obj) switch (cmd = (CmdType)buffer[2])
                        {
                            case CmdType.Status: case CmdType.InvokeResponse: case CmdType.Response:
                                cmd = (CmdType)buffer[2];
                                properties.Clear();
                                break;
                            case CmdType.Assign: case CmdType.Query: case CmdType.Invoke: case CmdType.Adjust:
                                cmd = (CmdType)buffer[2];
                                break;
                            default: cmd = null; break;
                        }
                    break;
                default: return this.parsePayload(buffer, null);

            }
            return 0;
        }

        /// <summary>
        /// For Int16 and Int32 values, a Transaction packet with a new id first raises Updated for
        /// the previous transaction's gathered properties, then switches id. A repeat of the same
        /// id does nothing.
        /// </summary>
        private int parsePacket(byte[] buffer, int value)
        {
            switch ((MsgType)buffer[1])
            {
                case MsgType.Transaction:
                    if (this.txn != value)
                    {
                        if (this.properties.Count > 0)
                        {
                            this.Updated(this.txn, this.obj, this.properties);
                            this.properties = new Dictionary<PropType, object>();
                        }
                        this.txn = value;
                    }
                    break;
                default: return this.parsePayload(buffer, value);
            }
            return 0;
        }

        /// <summary>
        /// For integer lists, an Object packet selects the path only when byte 2 is 0xff and
        /// otherwise clears it. It always clears cmd, so a new command must follow before payloads
        /// are kept.
        /// </summary>
        private int parsePacket(byte[] buffer, int[] value)
        {
            switch ((MsgType)buffer[1])
            {
                case MsgType.Object: this.obj = buffer[2] == 0xff ? value : null; this.cmd = null; break;
                default: return this.parsePayload(buffer, value);
            }
            return 0;
        }

        /// <summary>
        /// Checks that byte 0 is 0, then uses byte 3's data type to choose the next step. Fixed
        /// integers read 2 or 4 more bytes, while strings and lists first read a 2-byte count. A
        /// Null type is handled at once and returns 0, so the next packet restarts at offset 0.
        /// Anything else returns -1.
        /// </summary>
        private int parseHeader(byte[] buffer, int offset, int length)
        {
            if (buffer[0] != 0)
            {
                this.state = null;
                return -1;
            }
            switch ((DataType)buffer[3])
            {
                case DataType.Null:
                    this.state = this.parseHeader;
                    this.count = 4;
                    return this.parsePacket(buffer);
                case DataType.Int16:
                    this.state = this.parseInt16;
                    this.count = 2;
                    break;
                case DataType.Int32:
                    this.state = this.parseInt32;
                    this.count = 4;
                    break;
                case DataType.String: case DataType.Int16List: case DataType.Int32List: case DataType.StringList:
                    this.state = this.parseCount;
                    this.count = 2;
                    break;
                default:
                    this.state = null;
                    return -1;
            }
            return this.nextOffset(buffer, offset + length);
        }

        /// <summary>
        /// Rejects a negative count, or one that would run past the buffer end, by stopping the
        /// parser. Otherwise the next bytes go right after the current ones.
        /// </summary>
        private int nextOffset(byte[] buffer, int offset)
        {
            if (this.count < 0 || offset + this.count > buffer.Length)
            {
                this.state = null;
                return -1;
            }
            return offset;
        }

        private int parseInt16(byte[] buffer, int offset, int length)
        {
            // Big-endian: bytes 0x01 0x02 give 258.
            int value = (buffer[4] << 8) + buffer[5];
            this.state = this.parseHeader;
            this.count = 4;
            return this.parsePacket(buffer, value);
        }

        private int parseInt32(byte[] buffer, int offset, int length)
        {
            // With a first byte of 0x80 or more the shift reaches the sign bit and the value is
            // negative.
            int value = buffer[4] << 24;
            value += buffer[5] << 16;
            value += buffer[6] << 8;
            value += buffer[7];
            this.state = this.parseHeader;
            this.count = 4;
            return this.parsePacket(buffer, value);
        }

        /// <summary>
        /// Reads the 2-byte count at bytes 4-5. For strings it is the byte length. For integer
        /// lists it is doubled or quadrupled into bytes, so 3 Int32 elements need 12. For string
        /// lists it sizes the array, and each element then carries its own 2-byte length.
        /// </summary>
        private int parseCount(byte[] buffer, int offset, int length)
        {
            switch ((DataType)buffer[3])
            {
                case DataType.String:
                    this.state = this.parseString;
                    this.count = (buffer[4] << 8) + buffer[5];
                    break;
                case DataType.Int16List:
                    this.state = this.parseInt16List;
                    this.count = ((buffer[4] << 8) + buffer[5]) << 1;
                    break;
                case DataType.Int32List:
                    this.state = this.parseInt32List;
                    this.count = ((buffer[4] << 8) + buffer[5]) << 2;
                    break;
                case DataType.StringList:
                    // Codes below 0x60 in byte 2 are read as UTF-8 strings and others as raw byte
                    // arrays; parseString makes the same split.
                    if (buffer[2] < 0x60)
                    {
                        this.state = this.parseStringCount;
                        this.array = new string[(buffer[4] << 8) + buffer[5]];
                    }
                    else
                    {
                        this.state = this.parseBufferCount;
                        this.array = new byte[(buffer[4] << 8) + buffer[5]][];
                    }
                    // An empty list skips element reading and is delivered immediately.
                    if (this.array.Length > 0)
                    {
                        this.index = 0;
                        this.count = 2;
                    }
                    else
                    {
                        this.state = this.parseHeader;
                        this.count = 4;
                        return this.parsePayload(buffer, this.array);
                    }
                    break;
                default:
                    state = null;
                    return -1;
            }
            return this.nextOffset(buffer, offset + length);
        }

        private int parseString(byte[] buffer, int offset, int length)
        {
            if (buffer[2] < 0x60)
            {
                string value = Encoding.UTF8.GetString(buffer, offset, length);
                this.state = this.parseHeader;
                this.count = 4;
                return this.parsePayload(buffer, value);
            }
            byte[] value2 = new byte[length];
            Buffer.BlockCopy(buffer, offset, value2, 0, length);
            this.state = this.parseHeader;
            this.count = 4;
            return this.parsePayload(buffer, value2);
        }

        private int parseInt16List(byte[] buffer, int offset, int length)
        {
            int[] value = new int[length >> 1];
            for (int index = 0; index < value.Length; index++)
            {
                value[index] = buffer[offset++] << 8;
                value[index] += buffer[offset++];
            }
            this.state = this.parseHeader;
            this.count = 4;
            return this.parsePacket(buffer, value);
        }

        private int parseInt32List(byte[] buffer, int offset, int length)
        {
            int[] value = new int[length >> 2];
            for (int index = 0; index < value.Length; index++)
            {
                value[index] = buffer[offset++] << 24;
                value[index] += buffer[offset++] << 16;
                value[index] += buffer[offset++] << 8;
                value[index] += buffer[offset++];
            }
            this.state = this.parseHeader;
            this.count = 4;
            return this.parsePacket(buffer, value);
        }

        /// <summary>
        /// Element lengths are read at the running offset, so list elements follow each other from
        /// byte 6 onward and the whole list must fit in the buffer.
        /// </summary>
        private int parseBufferCount(byte[] buffer, int offset, int length)
        {
            this.state = this.parseBufferList;
            this.count = (buffer[offset] << 8) + buffer[offset + 1];
            return this.nextOffset(buffer, offset + length);
        }

        private int parseBufferList(byte[] buffer, int offset, int length)
        {
            // Copies the element, then either reads the next element's length or delivers the full
            // array once every slot is filled.
            this.array[this.index] = new byte[length];
            Buffer.BlockCopy(buffer, offset, (byte[])this.array[this.index++], 0, length);
            if (this.index < array.Length)
            {
                this.state = this.parseBufferCount;
                this.count = 2;
                return this.nextOffset(buffer, offset + length);
            }
            this.state = this.parseHeader;
            this.count = 4;
            return this.parsePayload(buffer, this.array);
        }

        private int parseStringCount(byte[] buffer, int offset, int length)
        {
            this.state = this.parseStringList;
            this.count = (buffer[offset] << 8) + buffer[offset + 1];
            return this.nextOffset(buffer, offset + length);
        }
        
        private int parseStringList(byte[] buffer, int offset, int length)
        {
            this.array[this.index++] = Encoding.UTF8.GetString(buffer, offset, length);
            if (this.index < array.Length)
            {
                this.state = this.parseStringCount;
                this.count = 2;
                return this.nextOffset(buffer, offset + length);
            }
            this.state = this.parseHeader;
            this.count = 4;
            return this.parsePayload(buffer, this.array);
        }
    }
}
