/*
 * Builds the byte arrays a client sends, each freshly allocated and big-endian wherever a value
 * spans several bytes. Every packet starts with a zero byte and a MsgType byte. Transaction
 * packets then give the value's byte size in bytes 2 and 3. The other packets put a command, a
 * property or 0xff in byte 2 and a data type in byte 3, ORed with SequenceType.LIST for arrays,
 * with any count or length in bytes 4 and 5. The object overload of PayloadPacket picks the typed
 * overload from the payload's runtime type.
 */
using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
    public static class CcspEncoder
    {
        /// <summary>
        /// Bytes 2 and 3 hold the value's size, 2, and the short follows high byte first; 0x1234
        /// gives a packet ending 00 02 12 34.
        /// </summary>
        public static byte[] TransactionPacket(short transaction)
        {
            return new byte[]{0x00, (byte)MsgType.Transaction, 0x00, 0x02,
                              (byte)((transaction >> 8) & 0xff), (byte)(transaction & 0xff)};
        }

        /// <summary>
        /// Same layout with size 4 and four value bytes; 0x01020304 gives a packet ending 00 04 01
        /// 02 03 04.
        /// </summary>
        public static byte[] TransactionPacket(int transaction)
        {
            return new byte[]{0x00, (byte)MsgType.Transaction, 0x00, 0x04,
                              (byte)((transaction >> 24) & 0xff), (byte)((transaction >> 16) & 0xff),
                              (byte)((transaction >> 8) & 0xff), (byte)(transaction & 0xff)};
        }

        /// <summary>
        /// Encodes an identifier as a list of shorts with the element count, not the byte count, in
        /// bytes 4 and 5; the count must fit in 16 bits for the header to describe the body.
        /// </summary>
        public static byte[] IdentifierPacket(short[] identifier)
        {
            // Each short takes two bytes, so a three-element identifier gives 6 + 6 = 12 bytes.
            byte[] packet = new byte[6 + (identifier.Length << 1)];

            packet[0] = 0;
            packet[1] = (byte)MsgType.Object;
            // Byte 2 holds 0xff here, where payload packets hold a PropType.
            packet[2] = 0xff;
            packet[3] = (byte)((byte)PackDataType.INT16 | (byte)SequenceType.LIST);
            packet[4] = (byte)((identifier.Length >> 8) & 0xff);
            packet[5] = (byte)(identifier.Length & 0xff);
            int idx = 6;
            for (int i = 0; i < identifier.Length; i++)
            {
                packet[idx++] = (byte)((identifier[i] >> 8) & 0xff);
                packet[idx++] = (byte)(identifier[i] & 0xff);
            }
            return packet;
        }

        public static byte[] IdentifierPacket(int[] identifier)
        {
            // Four bytes per element here, so a two-element identifier gives 6 + 8 = 14 bytes.
            byte[] packet = new byte[6 + (identifier.Length << 2)];

            packet[0] = 0;
            packet[1] = (byte)MsgType.Object;
            packet[2] = 0xff;
            packet[3] = (byte)((byte)PackDataType.INT32 | (byte)SequenceType.LIST);
            packet[4] = (byte)((identifier.Length >> 8) & 0xff);
            packet[5] = (byte)(identifier.Length & 0xff);
            int idx = 6;
            for (int i = 0; i < identifier.Length; i++)
            {
                packet[idx++] = (byte)((identifier[i] >> 24) & 0xff);
                packet[idx++] = (byte)((identifier[i] >> 16) & 0xff);
                packet[idx++] = (byte)((identifier[i] >> 8) & 0xff);
                packet[idx++] = (byte)(identifier[i] & 0xff);
            }
            return packet;
        }

        /// <summary>
        /// A four-byte command packet whose data type is NULL, with no body.
        /// </summary>
        public static byte[] CommandPacket(CmdType command)
        {
            return new byte[]{0x00, (byte)MsgType.Command, (byte)command, (byte)PackDataType.NULL};
        }

        /// <summary>
        /// A header-only payload packet with data type NULL; the object overload uses it when the
        /// payload is null.
        /// </summary>
        public static byte[] PayloadPacket(PropType property)
        {
            return new byte[]{0x00, (byte)MsgType.Payload, (byte)property, (byte)PackDataType.NULL};
        }

        /// <summary>
        /// A bool goes out as an INT16 value of 0 or 1, so true ends the packet with 00 01.
        /// </summary>
        public static byte[] PayloadPacket(PropType property, bool payload)
        {
            return new byte[]{0x00, (byte)MsgType.Payload, (byte)property, (byte)PackDataType.INT16, 
                              0x00, (byte)(payload ? 0x01 : 0x00)};
        }

        /// <summary>
        /// Negative values keep their two's-complement bits: -2 ends the packet with FF FE.
        /// </summary>
        public static byte[] PayloadPacket(PropType property, short payload)
        {
            return new byte[]{0x00, (byte)MsgType.Payload, (byte)property, (byte)PackDataType.INT16, 
                              (byte)((payload >> 8) & 0xff), (byte)(payload & 0xff)};
        }

        public static byte[] PayloadPacket(PropType property, int payload)
        {
            return new byte[]{0x00, (byte)MsgType.Payload, (byte)property, (byte)PackDataType.INT32, 
                              (byte)((payload >> 24) & 0xff), (byte)((payload >> 16) & 0xff),
                              (byte)((payload >> 8) & 0xff), (byte)(payload & 0xff)};
        }

        /// <summary>
        /// Bytes 4 and 5 hold the UTF-8 byte length, not the character count; "é" is one char but
        /// gives length 00 02.
        /// </summary>
        public static byte[] PayloadPacket(PropType property, string payload)
        {
            int payloadLen = System.Text.Encoding.UTF8.GetByteCount(payload);
            byte[] packet = new byte[6 + payloadLen];

            packet[0] = 0;
            packet[1] = (byte)MsgType.Payload;
            packet[2] = (byte)property;
            packet[3] = (byte)PackDataType.STR;
            packet[4] = (byte)((payloadLen >> 8) & 0xff);
            packet[5] = (byte)(payloadLen & 0xff);

            // Encodes the string straight into the packet after the six header bytes, filling
            // exactly the payloadLen bytes counted above.
            System.Text.Encoding.UTF8.GetBytes(payload, 0, payload.Length, packet, 6);

            return packet;
        }

        /// <summary>
        /// Raw bytes are tagged STR, the same as a string, and copied unchanged after the two-byte
        /// length.
        /// </summary>
        public static byte[] PayloadPacket(PropType property, byte[] payload)
        {
            byte[] packet = new byte[6 + payload.Length];

            packet[0] = 0;
            packet[1] = (byte)MsgType.Payload;
            packet[2] = (byte)property;
            packet[3] = (byte)PackDataType.STR;
            packet[4] = (byte)((payload.Length >> 8) & 0xff);
            packet[5] = (byte)(payload.Length & 0xff);

            payload.CopyTo(packet, 6);

            return packet;
        }

        /// <summary>
        /// The element count, not the byte count, goes in bytes 4 and 5, and each short follows
        /// high byte first.
        /// </summary>
        public static byte[] PayloadPacket(PropType property, short[] payload)
        {
            byte[] packet = new byte[6 + (payload.Length << 1)];

            packet[0] = 0;
            packet[1] = (byte)MsgType.Payload;
            packet[2] = (byte)property;
            packet[3] = (byte)((byte)PackDataType.INT16 | (byte)SequenceType.LIST);
            packet[4] = (byte)((payload.Length >> 8) & 0xff);
            packet[5] = (byte)(payload.Length & 0xff);

            int valueIndex = 6;
            for (int i = 0; i < payload.Length; i++)
            {
                packet[valueIndex++] = (byte)((payload[i] >> 8) & 0xff);
                packet[valueIndex++] = (byte)(payload[i] & 0xff);
            }
            return packet;
        }

        public static byte[] PayloadPacket(PropType property, int[] payload)
        {
            byte[] packet = new byte[6 + (payload.Length << 2)];

            packet[0] = 0;
            packet[1] = (byte)MsgType.Payload;
            packet[2] = (byte)property;
            packet[3] = (byte)((byte)PackDataType.INT32 | (byte)SequenceType.LIST);
            packet[4] = (byte)((payload.Length >> 8) & 0xff);
            packet[5] = (byte)(payload.Length & 0xff);

            int valueIndex = 6;
            for (int i = 0; i < payload.Length; i++)
            {
                // The byte cast keeps only the low eight bits, so these shifts give the same bytes
                // as the masked form in the other overloads.
                packet[valueIndex++] = (byte)(payload[i] >> 24);
                packet[valueIndex++] = (byte)(payload[i] >> 16);
                packet[valueIndex++] = (byte)(payload[i] >> 8);
                packet[valueIndex++] = (byte)(payload[i]);
            }
            return packet;
        }

        /// <summary>
        /// Bytes 4 and 5 hold the number of strings, and each string is written as its own two-byte
        /// UTF-8 length followed by its bytes; {"ab","c"} gives 6 + 2 + 2 + 2 + 1 = 13 bytes,
        /// ending 00 02 61 62 00 01 63.
        /// </summary>
        public static byte[] PayloadPacket(PropType property, string[] payload)
        {
            // size of data length indexes
            int packetLen = 6 + (payload.Length << 1);

            // Walks the array backwards, adding every string's UTF-8 byte count to the header and
            // length-prefix bytes counted above.
            int i = payload.Length;
            while (0 <= --i)
                packetLen += System.Text.Encoding.UTF8.GetByteCount(payload[i]);

            byte[] packet = new byte[packetLen];

            packet[0] = 0;
            packet[1] = (byte)MsgType.Payload;
            packet[2] = (byte)property;
            packet[3] = (byte)((byte)PackDataType.STR | (byte)SequenceType.LIST);
            packet[4] = (byte)((payload.Length >> 8) & 0xff);
            packet[5] = (byte)(payload.Length & 0xff);

            int valueIndex = 6;
            int payloadLen;
            for (i = 0; i < payload.Length; i++)
            {
                // The bytes are written two places past valueIndex, so the length returned by
                // GetBytes can then fill the two-byte gap in front of them.
                payloadLen = System.Text.Encoding.UTF8.GetBytes(payload[i], 0, payload[i].Length, packet, valueIndex + 2);
                packet[valueIndex++] = (byte)((payloadLen >> 8) & 0xff);
                packet[valueIndex++] = (byte)(payloadLen & 0xff);
                valueIndex += payloadLen;
            }
            return packet;
        }
        
        /// <summary>
        /// Same layout as the string-array overload, with raw byte arrays in place of UTF-8
        /// strings; {[1,2],[]} gives 6 + 4 + 2 = 12 bytes, and the empty element leaves only its 00
        /// 00 length.
        /// </summary>
        public static byte[] PayloadPacket(PropType property, byte[][] payload)
        {
            int packetLen = 6 + (payload.Length << 1);

            int i = payload.Length;
            while (0 <= --i)
                packetLen += payload[i].Length;

            byte[] packet = new byte[packetLen];

            packet[0] = 0;
            packet[1] = (byte)MsgType.Payload;
            packet[2] = (byte)property;
            packet[3] = (byte)((byte)PackDataType.STR | (byte)SequenceType.LIST);
            packet[4] = (byte)((payload.Length >> 8) & 0xff);
            packet[5] = (byte)(payload.Length & 0xff);

            int valueIndex = 6;
            for (i = 0; i < payload.Length; i++)
            {
                packet[valueIndex++] = (byte)((payload[i].Length >> 8) & 0xff);
                packet[valueIndex++] = (byte)(payload[i].Length & 0xff);
                payload[i].CopyTo(packet, valueIndex);
                valueIndex += payload[i].Length;
            }
            return packet;
        }

        /// <summary>
        /// Picks the typed overload from the boxed value's exact runtime type, so a boxed long, a
        /// boxed byte or a List&lt;int&gt; matches no branch and is rejected, and a boxed int is
        /// never narrowed to INT16.
        /// </summary>
        public static byte[] PayloadPacket(PropType property, object payload)
        {
            byte[] packet;

            // A null payload maps to the header-only NULL packet rather than an exception.
            if (payload == null)
            {
                packet = PayloadPacket(property);
            }
            else if (payload is bool)
            {
                packet = PayloadPacket(property, (bool)payload);
            }
            else if (payload is short)
            {
                packet = PayloadPacket(property, (short)payload);
            }
            else if (payload is int)
            {
                packet = PayloadPacket(property, (int)payload);
            }
            else if (payload is string)
            {
                packet = PayloadPacket(property, (string)payload);
            }
            else if (payload is byte[])
            {
                packet = PayloadPacket(property, (byte[])payload);
            }
            else if (payload is short[])
            {
                packet = PayloadPacket(property, (short[])payload);
            }
            else if (payload is int[])
            {
                packet = PayloadPacket(property, (int[])payload);
            }
            else if (payload is string[])
            {
                packet = PayloadPacket(property, (string[])payload);
            }
            else if (payload is byte[][])
            {
                packet = PayloadPacket(property, (byte[][])payload);
            }
            else
            {
                throw new ArgumentException("Type of payload not supported", "payload");
            }

            return packet;
        }
    }
}
