// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// An agent answered with an error status.
    /// </summary>
    public class SnmpException : Exception
    {
        public SnmpException(ErrorCode status, int index)
            : base($"SNMP error {status} at index {index}")
        {
            Status = status;
            Index = index;
        }

        public ErrorCode Status { get; }

        public int Index { get; }
    }
}
