/*
 * Protocol codes for BdsPacket.Protocol. Codes that have no case in the processor are dequeued and
 * dropped without effect.
 */
namespace Pelbenix.Module.LinkService.Bds.Model
{
    public enum BdsProtocol
    {
        DcV2 = 0x21,
        CellImpV2 = 0x22,
        Record = 0x23,
        CellVoltV2 = 0x24,
        DcV3 = 0x31,
        CellImpV3 = 0x32,
        CellVoltV3 = 0x34,
        FirmwareVersion = 0x04,
        DcIcom = 0x41,
        CellImpIcom = 0x42,
        CellImpVolt = 0x44
    }
}
