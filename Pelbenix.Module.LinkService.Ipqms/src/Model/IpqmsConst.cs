/*
 * Holds the protocol's shared values: frame head and tail bytes, a minimum size, device states,
 * message type codes and the stop/start run command values.
 */
namespace Pelbenix.Module.LinkService.Ipqms.Model
{
    public static class IpqmsConst
    {
        public const int MinSize = 8;

        public const byte Head = 0xfd;
        public const byte Tail = 0xfb;
    }

    public enum IpqmsState
    {
        Stop1,
        Test,
        Stop,
        Run,
        Wait
    }

    /// <summary>
    /// Each code fits in one byte, like IpqmsPacket.Protocole.
    /// </summary>
    public enum IpqmsProtocol
    {
        DC_AC = 0x51,
        Cell = 0x52,
        RecordData = 0x55,
        EventData = 0x56,
        OnOffCmd = 0x60,
        NormalCmd = 0x61,
        PeriodCmd = 0x62,
        CellAlarmCmd = 0x64,
        TotalAlarmCmd = 0x65,
        TimeCmd = 0x66,
        VersionCmd = 0x67,
    }

    public enum IpqmsRunCmdCode
    {
        Stop = 0,
        Start
    }
}
