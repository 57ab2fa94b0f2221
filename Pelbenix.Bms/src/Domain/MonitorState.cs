/*
 * Monitor connection state, byte-sized; default(MonitorState) is Offline.
 */
namespace Pelbenix.Bms.Domain
{
    public enum MonitorState : byte
    {
        Offline = 0,
        Online = 1,
        Initializing = 2
    }
}
