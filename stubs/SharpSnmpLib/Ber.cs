// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System;
using System.IO;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// BER tag-length-value framing shared by every data type and message.
    /// </summary>
    internal static class Ber
    {
        public static void WriteTlv(Stream stream, SnmpType type, byte[] content)
        {
            stream.WriteByte((byte)type);
            WriteLength(stream, content.Length);
            stream.Write(content, 0, content.Length);
        }

        public static void WriteLength(Stream stream, int length)
        {
            if (length < 0x80)
            {
                stream.WriteByte((byte)length);
                return;
            }

            // Long form: 0x80 | count of length bytes, then the length big-endian.
            var count = length > 0xFFFFFF ? 4 : length > 0xFFFF ? 3 : length > 0xFF ? 2 : 1;
            stream.WriteByte((byte)(0x80 | count));
            for (var i = count - 1; i >= 0; i--)
            {
                stream.WriteByte((byte)(length >> (8 * i)));
            }
        }

        /// <summary>
        /// Reads one element and returns its tag and content.
        /// </summary>
        public static byte[] ReadTlv(Stream stream, out SnmpType type)
        {
            var tag = stream.ReadByte();
            if (tag < 0)
            {
                throw new EndOfStreamException("BER: no more elements");
            }

            type = (SnmpType)tag;
            var length = ReadLength(stream);
            var content = new byte[length];
            var read = 0;
            while (read < length)
            {
                var n = stream.Read(content, read, length - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException("BER: element shorter than its length");
                }
                read += n;
            }
            return content;
        }

        private static int ReadLength(Stream stream)
        {
            var first = stream.ReadByte();
            if (first < 0)
            {
                throw new EndOfStreamException("BER: missing length");
            }
            if (first < 0x80)
            {
                return first;
            }

            var count = first & 0x7F;
            if (count == 0 || count > 4)
            {
                throw new InvalidDataException("BER: unsupported length form " + first);
            }

            var length = 0;
            for (var i = 0; i < count; i++)
            {
                var b = stream.ReadByte();
                if (b < 0)
                {
                    throw new EndOfStreamException("BER: missing length");
                }
                length = (length << 8) | b;
            }
            return length;
        }

        public static byte[] ToBytes(ISnmpData data)
        {
            using (var stream = new MemoryStream())
            {
                data.AppendBytesTo(stream);
                return stream.ToArray();
            }
        }
    }
}
