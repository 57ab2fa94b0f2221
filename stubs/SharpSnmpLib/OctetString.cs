// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System.IO;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// Raw bytes, shown as text (UTF-8) by ToString.
    /// </summary>
    public sealed class OctetString : ISnmpData
    {
        private readonly byte[] _raw;
        private readonly Encoding _encoding = Encoding.UTF8;

        public OctetString(string content)
        {
            _raw = Encoding.UTF8.GetBytes(content ?? string.Empty);
        }

        public OctetString(string content, Encoding encoding)
        {
            _encoding = encoding;
            _raw = encoding.GetBytes(content ?? string.Empty);
        }

        internal OctetString(byte[] raw)
        {
            _raw = raw;
        }

        public SnmpType TypeCode => SnmpType.OctetString;

        public byte[] GetRaw()
        {
            return (byte[])_raw.Clone();
        }

        public void AppendBytesTo(Stream stream)
        {
            Ber.WriteTlv(stream, TypeCode, _raw);
        }

        public override string ToString()
        {
            return _encoding.GetString(_raw);
        }
    }
}
