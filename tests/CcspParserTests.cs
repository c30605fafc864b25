/*
 * Builds messages with CcspEncoder and feeds them to a CcspParser with a 4096-byte buffer through
 * its Reset and Parse calls. Each message is a transaction, identifier 1.1.2, a command, the
 * payloads, and a NULL payload. Every Updated event is collected as a tuple of transaction, oid
 * and properties. The tests then check the values read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frame;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    /// <summary>
    /// The wire rules the jobs rest on: CcspEncoder's fragments read back by CcspParser, fed as the
    /// client feeds it (the bytes asked for, at the offset asked for, length the end position).
    /// </summary>
    public class CcspParserTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own parser and
        /// update list.
        /// </summary>
        private readonly CcspParser _parser = new CcspParser(4096);
        private readonly List<Tuple<int, int[], Dictionary<PropType, object>>> _updates = new List<Tuple<int, int[], Dictionary<PropType, object>>>();

        public CcspParserTests()
        {
            _parser.Updated += (txn, oid, properties) => _updates.Add(Tuple.Create(txn, oid, properties));
        }

        private static byte[] Message(int txn, CmdType command, params byte[][] payloads)
        {
            // The NULL payload packet closes the list of payloads.
            return CcspEncoder.TransactionPacket(txn).Concat(CcspEncoder.IdentifierPacket(new[] { 1, 1, 2 }))
                .Concat(CcspEncoder.CommandPacket(command)).Concat(payloads.SelectMany(p => p))
                .Concat(CcspEncoder.PayloadPacket(PropType.NULL)).ToArray();
        }

        /// <summary>
        /// Feeds the bytes; split > 0 hands the first item's bytes over in two reads of which the
        /// first stops split bytes short.
        /// </summary>
        private void Feed(byte[] data, int split = 0)
        {
            int offset, length, position = 0;
            // Reset returns the buffer along with the offset and length of the first read.
            byte[] buffer = _parser.Reset(out offset, out length);
            while (position < data.Length)
            {
                int end = offset + length;
                if (split > 0)
                {
                    // Copies all but the last split bytes. Parse must then return minus split, the
                    // number of bytes still missing (split 3 gives -3).
                    Array.Copy(data, position, buffer, offset, length - split);
                    int partial = end - split;
                    Assert.Equal(-split, _parser.Parse(ref offset, ref partial));
                    // The missing bytes are placed right after the rest, and the normal parse
                    // below runs with the full end position.
                    Array.Copy(data, position + length - split, buffer, end - split, split);
                    split = 0;
                }
                else
                {
                    Array.Copy(data, position, buffer, offset, length);
                }
                position += length;
                // Parse receives the end position in place of a count. It rewrites offset and
                // length by reference for the next read, and each complete fragment returns 1.
                length = end;
                Assert.Equal(1, _parser.Parse(ref offset, ref length));
            }
        }

        [Fact]
        public void AFragmentSplitAcrossTwoReadsIsReadWhole()
        {
            Feed(Message(7, CmdType.Response, CcspEncoder.PayloadPacket(PropType.NAME, "Gain")), 3);

            var update = Assert.Single(_updates);
            Assert.Equal(7, update.Item1);
            Assert.Equal(new[] { 1, 1, 2 }, update.Item2);
            Assert.Equal("Gain", update.Item3[PropType.NAME]);
        }

        [Fact]
        public void Int16IsReadUnsignedAndInt32Signed()
        {
            Feed(Message(1, CmdType.Response, CcspEncoder.PayloadPacket(PropType.INTVALUE, (short)-2), CcspEncoder.PayloadPacket(PropType.RANGELOW, -2)));

            // A short of -2 comes back as 0xfffe (65534), while an int -2 stays -2.
            Assert.Equal(0xfffe, _updates[0].Item3[PropType.INTVALUE]);
            Assert.Equal(-2, _updates[0].Item3[PropType.RANGELOW]);
        }

        [Fact]
        public void PropertiesBelow0x60CarryStringsAndFromThereOnBytes()
        {
            byte[][] records = { new byte[] { 1, 2 }, new byte[0] };
            Feed(Message(1, CmdType.InvokeResponse, CcspEncoder.PayloadPacket(PropType.ENUMLABELS, new[] { "Off", "On" }),
                CcspEncoder.PayloadPacket(PropType.SYSTEM_TOPOLOGY, records), CcspEncoder.PayloadPacket(PropType.DEVICE_INFO, "ab")));

            var properties = _updates[0].Item3;
            // ENUMLABELS decodes to strings, whereas DEVICE_INFO, written as "ab", comes back as
            // the raw bytes 0x61 0x62.
            Assert.Equal(new[] { "Off", "On" }, properties[PropType.ENUMLABELS]);
            Assert.Equal(records, properties[PropType.SYSTEM_TOPOLOGY]);
            Assert.Equal(new byte[] { 0x61, 0x62 }, properties[PropType.DEVICE_INFO]);
        }

        [Fact]
        public void AnErrorFragmentGivesItsCodeAndText()
        {
            Feed(Message(3, CmdType.Response, FrameStandIn.ErrorPacket(5, "No such object")));

            var properties = _updates.Single().Item3;
            // The error code comes back as a byte, and the text under ERRORDATA.
            Assert.Equal((byte)5, properties[PropType.ERROR]);
            Assert.Equal("No such object", properties[PropType.ERRORDATA]);
        }
    }
}
