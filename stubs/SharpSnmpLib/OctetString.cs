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

        public OctetString(string content)
        {
            _raw = Encoding.UTF8.GetBytes(content ?? string.Empty);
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
            return Encoding.UTF8.GetString(_raw);
        }
    }
}
