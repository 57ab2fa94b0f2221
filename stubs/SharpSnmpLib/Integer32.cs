// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System.Collections.Generic;
using System.IO;

namespace Lextm.SharpSnmpLib
{
    public sealed class Integer32 : ISnmpData
    {
        public Integer32(int value)
        {
            ToInt32Value = value;
        }

        internal Integer32(byte[] content)
        {
            if (content.Length == 0 || content.Length > 4)
            {
                throw new InvalidDataException("BER: bad INTEGER length " + content.Length);
            }

            // Big-endian two's complement, sign taken from the first byte.
            var value = (sbyte)content[0];
            int result = value;
            for (var i = 1; i < content.Length; i++)
            {
                result = (result << 8) | content[i];
            }
            ToInt32Value = result;
        }

        public int ToInt32Value { get; }

        public SnmpType TypeCode => SnmpType.Integer32;

        public void AppendBytesTo(Stream stream)
        {
            // Shortest two's complement form: drop leading bytes that only repeat the sign.
            var bytes = new List<byte>
            {
                (byte)(ToInt32Value >> 24), (byte)(ToInt32Value >> 16), (byte)(ToInt32Value >> 8), (byte)ToInt32Value
            };
            while (bytes.Count > 1 &&
                   (bytes[0] == 0x00 && (bytes[1] & 0x80) == 0 || bytes[0] == 0xFF && (bytes[1] & 0x80) != 0))
            {
                bytes.RemoveAt(0);
            }
            Ber.WriteTlv(stream, TypeCode, bytes.ToArray());
        }

        public override string ToString()
        {
            return ToInt32Value.ToString();
        }
    }
}
