// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System.Collections.Generic;
using System.IO;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// Decodes BER elements into the data types of this library.
    /// </summary>
    public static class DataFactory
    {
        public static ISnmpData CreateSnmpData(byte[] buffer)
        {
            using (var stream = new MemoryStream(buffer))
            {
                return CreateSnmpData(stream);
            }
        }

        public static ISnmpData CreateSnmpData(Stream stream)
        {
            var content = Ber.ReadTlv(stream, out var type);
            switch (type)
            {
                case SnmpType.Integer32:
                    return new Integer32(content);
                case SnmpType.OctetString:
                    return new OctetString(content);
                case SnmpType.Null:
                    return new Null();
                case SnmpType.ObjectIdentifier:
                    return new ObjectIdentifier(content);
                case SnmpType.IPAddress:
                    return new IP(content);
                case SnmpType.Sequence:
                    return new Sequence(ReadAll(content));
                default:
                    throw new InvalidDataException("BER: unsupported type 0x" + ((byte)type).ToString("X2"));
            }
        }

        /// <summary>
        /// Decodes every element of a constructed value's content.
        /// </summary>
        internal static List<ISnmpData> ReadAll(byte[] content)
        {
            var items = new List<ISnmpData>();
            using (var stream = new MemoryStream(content))
            {
                while (stream.Position < stream.Length)
                {
                    items.Add(CreateSnmpData(stream));
                }
            }
            return items;
        }
    }
}
