// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// Generic trap type of an SNMP v1 trap (RFC 1157).
    /// </summary>
    public enum GenericCode
    {
        ColdStart = 0,
        WarmStart = 1,
        LinkDown = 2,
        LinkUp = 3,
        AuthenticationFailure = 4,
        EgpNeighborLoss = 5,
        EnterpriseSpecific = 6
    }
}
