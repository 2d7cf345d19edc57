/*
 * Unit tests of the add-in's wire encoding in Packet: big-endian integers, strings as a four-byte
 * UTF-8 byte count followed by the bytes, with -1 for null, rejection of negative or truncated
 * lengths, and header reads that turn an error packet or a wrong type into an exception.
 */
using System;
using System.IO;
using Xunit;

namespace RenvaLin.Tests
{
    public class PacketTest
    {
        [Fact]
        public void integersAreBigEndian()
        {
            MemoryStream stream = new MemoryStream();
            Packet.writeInt(stream, 0x01020304);
            Packet.writeLong(stream, 0x0102030405060708L);
            // -2 in two's complement, big-endian, gives FF FF FF FE.
            Packet.writeInt(stream, -2);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 1, 2, 3, 4, 5, 6, 7, 8, 0xFF, 0xFF, 0xFF, 0xFE }, stream.ToArray());
            stream.Position = 0;
            Assert.Equal(0x01020304, Packet.readInt(stream));
            Assert.Equal(0x0102030405060708L, Packet.readLong(stream));
            Assert.Equal(-2, Packet.readInt(stream));
        }

        [Fact]
        public void stringsCarryTheirUtf8LengthAndMinusOneForNull()
        {
            MemoryStream stream = new MemoryStream();
            // "é" is the two UTF-8 bytes C3 A9, so the length written is 2, not the character
            // count 1.
            Packet.writeString(stream, "é");
            Packet.writeString(stream, null);
            Assert.Equal(new byte[] { 0, 0, 0, 2, 0xC3, 0xA9, 0xFF, 0xFF, 0xFF, 0xFF }, stream.ToArray());
            stream.Position = 0;
            Assert.Equal("é", Packet.readString(stream));
            // The next string is the null written above, which readStringNotNull refuses.
            Assert.Contains("Unexpected null string", Assert.Throws<Exception>(() => Packet.readStringNotNull(stream)).Message);
        }

        [Fact]
        public void badStringsAreRejected()
        {
            Assert.Contains("Negative string length: -2",
                Assert.Throws<Exception>(() => Packet.readString(new MemoryStream(new byte[] { 0xFF, 0xFF, 0xFF, 0xFE }))).Message);
            // A length of 5 with only two bytes left ends the stream early.
            Assert.Throws<EndOfStreamException>(() => Packet.readString(new MemoryStream(new byte[] { 0, 0, 0, 5, 1, 2 })));
        }

        [Fact]
        public void errorAndWrongPacketTypesThrow()
        {
            MemoryStream stream = new MemoryStream();
            Packet.writeError(stream, "boom");
            Packet.writeHeader(stream, Protocol.PACKET_IDE_PROBE_RESP);
            stream.Position = 0;
            // readHeader throws with the error packet's own text as its message.
            Assert.Equal("boom", Assert.Throws<Exception>(() => Packet.readHeader(stream)).Message);
            Assert.Contains("Wrong packet type: 30001", Assert.Throws<Exception>(() => Packet.readHeaderWithStandardResponse(stream)).Message);
        }
    }
}
