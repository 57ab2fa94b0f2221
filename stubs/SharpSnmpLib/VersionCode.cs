// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// Version field of a message. Only V1 messages are built here.
    /// </summary>
    public enum VersionCode
    {
        V1 = 0,
        V2 = 1
    }
}
