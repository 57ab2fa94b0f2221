// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System.IO;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// The empty value a GET request carries for each variable.
    /// </summary>
    public sealed class Null : ISnmpData
    {
        public SnmpType TypeCode => SnmpType.Null;

        public void AppendBytesTo(Stream stream)
        {
            Ber.WriteTlv(stream, TypeCode, new byte[0]);
        }

        public override string ToString()
        {
            return "Null";
        }
    }
}
