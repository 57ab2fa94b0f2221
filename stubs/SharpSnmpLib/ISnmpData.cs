// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System.IO;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// One BER-encoded value: its tag, and its full encoding (tag, length, content).
    /// </summary>
    public interface ISnmpData
    {
        SnmpType TypeCode { get; }

        void AppendBytesTo(Stream stream);
    }
}
