// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System.IO;
using System.Net;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// IpAddress value: four bytes, tag 0x40.
    /// </summary>
    public sealed class IP : ISnmpData
    {
        private readonly byte[] _address;

        public IP(string address)
            : this(IPAddress.Parse(address).GetAddressBytes())
        {
        }

        internal IP(byte[] content)
        {
            if (content.Length != 4)
            {
                throw new InvalidDataException("BER: bad IpAddress length " + content.Length);
            }
            _address = content;
        }

        public SnmpType TypeCode => SnmpType.IPAddress;

        public void AppendBytesTo(Stream stream)
        {
            Ber.WriteTlv(stream, TypeCode, _address);
        }

        public override string ToString()
        {
            return new IPAddress(_address).ToString();
        }
    }
}
