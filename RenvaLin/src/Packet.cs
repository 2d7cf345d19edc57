/*
 * Frames the values of a request/response protocol on a Stream, all in big-endian byte order.
 * Every packet starts with a 12-byte header: the 8-byte MAGIC followed by a 4-byte packet type.
 * Strings are sent as a 4-byte UTF-8 byte count followed by the bytes, with -1 standing for null.
 * readHeader checks the header and turns error-response packets into exceptions, so its callers
 * only see other packet types. Every read throws EndOfStreamException when the stream ends before
 * a value is complete.
 */
using System;
using System.IO;
using System.Text;

namespace RenvaLin
{
    /*
     * Each packet starts with 8-byte magic number value and 4-byte packet type
     *
     * All integers are big-endian
     */
    class Packet
    {
        /// <summary>
        /// readHeader compares the first 8 bytes of every packet with this value and throws
        /// IOException on any other value.
        /// </summary>
        private const long MAGIC = 987654321L;

        /// <summary>
        /// Only static members exist, so no instance is ever created.
        /// </summary>
        private Packet()
        {
        }

        /// <summary>
        /// The caller writes the payload fields after this header and flushes the stream itself.
        /// </summary>
        public static void writeHeader(Stream outputStream, int packetType)
        {
            writeLong(outputStream, MAGIC);
            writeInt(outputStream, packetType);
        }

        /**
         * Returns packet type if header is correct
         */ 
        public static int readHeader(Stream inputStream)
        {
            long magic = readLong(inputStream);
            if (MAGIC != magic)
            {
                throw new IOException("Invalid header magic number:" + magic);
            }

            int packetType = readInt(inputStream);            
            
            // An error response carries one string, which is read here so the payload is consumed
            // before throwing; a message that starts with "Unknown packet type:" is reported with
            // INCOMPATIBLE_AGENT_MESSAGE prepended.
            if (packetType == Protocol.PACKET_ERROR_RESP)
            {
                string errorMessage = readString(inputStream);
                if (errorMessage != null && errorMessage.StartsWith("Unknown packet type:"))
                {
                    throw new Exception(Protocol.INCOMPATIBLE_AGENT_MESSAGE + "\n" + errorMessage);
                }
                else
                {
                    throw new Exception(errorMessage);
                }
            }
            
            return packetType;
        }

        /// <exception cref="Exception" />
        /// <exception cref="IOException" />
        /// <exception cref="EndOfStreamException" />
        public static void readHeaderWithStandardResponse(Stream inputStream)
        {
            int packetType = readHeader(inputStream);

            // Every type other than PACKET_OK_RESP, including request types, throws.
            if (Protocol.PACKET_OK_RESP != packetType)
            {
                throw new Exception(Protocol.INCOMPATIBLE_AGENT_MESSAGE + "\nWrong packet type: " + packetType);
            }
        }

        public static void writeInt(Stream outputStream, int value /* 32 bit */)
        {
            // Writes the most significant byte first through shifts of 24, 16, 8 and 0; 0x01020304
            // goes out as 01 02 03 04, and -1 goes out as FF FF FF FF.
            for (int i = 24; i >= 0; i-=8) {
                outputStream.WriteByte((byte)(value >> i));
            }
        }

        public static int readInt(Stream inputStream) /* 32 bit */
        {
            int result = 0;
            
            for (int i = 24; i >= 0; i-=8)
            {
                // Shifting the first byte by 24 sets the sign bit when needed, so FF FF FF FF
                // reads back as -1, the null-string marker.
                result |= (readByte(inputStream) << i);
            }
            
            return result; 
        }
        
        public static void writeLong(Stream outputStream, long value)
        {
            for (int i = 56; i >= 0; i-=8) {
                outputStream.WriteByte((byte)(value >> i));
            }
        }

        public static long readLong(Stream inputStream)
        {
            long result = 0;
            
            for (int i = 56; i >= 0; i-=8)
            {
                // The cast to long must come before the shift, because an int shift count is
                // masked to 5 bits, so a shift of 56 on an int would act as a shift of 24.
                result |= ((long)readByte(inputStream) << i);
            }
            
            return result;
        }

        /// <summary>
        /// Throwing here means readInt and readLong never return a value built from a partial read.
        /// </summary>
        private static int readByte(Stream inputStream)
        {
            // ReadByte gives -1 at the end of the stream, which is no byte of the value.
            int b = inputStream.ReadByte();
            if (b == -1)
            {
                throw new EndOfStreamException();
            }
            return b;
        }

        public static void writeDouble(Stream outputStream, double value)
        {
            // A double travels as its IEEE 754 bit pattern in eight big-endian bytes.
            writeLong(outputStream, BitConverter.DoubleToInt64Bits(value));
        }

        public static void writeBoolean(Stream outputStream, bool value)
        {
            // A single byte, 1 or 0, with no length prefix.
            outputStream.WriteByte(value ? (byte)1 : (byte)0);
        }

        public static void writeString(Stream outputStream, string theString)
        {
            // Null is encoded as length -1, which readString maps back to null; an empty string
            // writes length 0 and reads back as "".
            if (theString == null)
            {
                writeInt(outputStream, -1);
                return;
            }
            
            byte[] b = Encoding.UTF8.GetBytes(theString);
            // The prefix counts UTF-8 bytes, not characters, so "é" is sent with length 2.
            writeInt(outputStream, b.Length);
            for (int i = 0; i < b.Length; i++)
            {
                outputStream.WriteByte(b[i]);
            }
        }

        /**
       * Can return null
       */        
        public static string readString(Stream inputStream)
        {
            int len = readInt(inputStream);
            if (len == -1)
            {
                return null;
            }

            // Negative lengths other than -1 are rejected before any buffer is allocated.
            if (len < 0)
            {
                throw new Exception("Communication failed.\nThe response contains incorrect data.\nNegative string length: " + len);
            }

            byte[] ar;
                try
                {
                    ar = readBytes(inputStream, len);
                }
                catch (OutOfMemoryException)
                {
                    // Allocation failure caused by an oversized length is reported as incorrect
                    // data that names the length.
                    throw new Exception(Protocol.INCORRECT_DATA_MESSAGE + "\nCannot allocate " + len + " bytes");
                }

            return Encoding.UTF8.GetString(ar);
        }

        private static byte[] readBytes(Stream inputStream, int len)
        {
            // The buffer holds at most 8192 bytes and the MemoryStream grows only with the data
            // actually received, so a bogus large length ends in EndOfStreamException. A length of
            // 20000 takes at least three reads of up to 8192, 8192 and 3616 bytes, and a length of
            // 0 skips the loop and returns an empty array.
            int chunkSize = Math.Min(len, 8192);
            MemoryStream result = new MemoryStream(chunkSize);
            byte[] chunk = new byte[chunkSize];
            int remaining = len;
            while (remaining > 0)
            {
                // Read may return fewer bytes than requested, so the loop repeats until the
                // remaining count reaches zero; a return of zero means the stream has ended.
                int read = inputStream.Read(chunk, 0, Math.Min(remaining, chunk.Length));
                if (read <= 0)
                {
                    throw new EndOfStreamException();
                }
                result.Write(chunk, 0, read);
                remaining -= read;
            }
            return result.ToArray();
        }

        /// <exception cref="IOException" />
        /// <exception cref="Exception" />
        public static string readStringNotNull(Stream inputStream)
        {
            // Used for fields where the protocol does not allow null.
            string result = readString(inputStream);
            if (result == null)
            {
                throw new Exception(Protocol.INCORRECT_DATA_MESSAGE + "\nUnexpected null string");
            }
            return result;
        }
        
        public static void flush(Stream outputStream)
        {
            outputStream.Flush();
        }
        
        public static void writeError(Stream outputStream, string message)
        {
            // Sends a complete error packet and flushes it at once; a peer reading it with
            // readHeader throws an exception carrying this message.
            writeHeader(outputStream, Protocol.PACKET_ERROR_RESP);
            writeString(outputStream, message);
            flush(outputStream);
        }
    }
}
