// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// Error status of an SNMP v1 response.
    /// </summary>
    public enum ErrorCode
    {
        NoError = 0,
        TooBig = 1,
        NoSuchName = 2,
        BadValue = 3,
        ReadOnly = 4,
        GenError = 5
    }
}
