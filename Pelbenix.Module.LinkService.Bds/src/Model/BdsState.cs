/*
 * Run state from a payload's first byte, mapped onto DeviceState by the processor.
 */
namespace Pelbenix.Module.LinkService.Bds.Model
{
    public enum BdsState
    {
        Stop = 0,
        Test = 0x01,
        Ready = 0x02,
        Run = 0x03,
        Wait = 0x04,
    }
}
