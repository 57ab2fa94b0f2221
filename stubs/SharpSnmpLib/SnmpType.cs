// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// BER tags of the SNMP data types and PDUs this replacement reads and writes.
    /// </summary>
    public enum SnmpType : byte
    {
        Integer32 = 0x02,
        OctetString = 0x04,
        Null = 0x05,
        ObjectIdentifier = 0x06,
        Sequence = 0x30,
        IPAddress = 0x40,
        TimeTicks = 0x43,
        GetRequestPdu = 0xA0,
        GetNextRequestPdu = 0xA1,
        GetResponsePdu = 0xA2,
        SetRequestPdu = 0xA3,
        TrapV1Pdu = 0xA4,
        GetBulkRequestPdu = 0xA5
    }
}
