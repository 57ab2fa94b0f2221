namespace Pelbenix.Bms.Domain
{
    /// <summary>
    /// Stored as a byte. Resistance measurement runs both in normal mode and in discharge mode.
    /// </summary>
    public enum DeviceState : byte
    {
        UNKNOWN                                     = 0,
        STOP                                        = 1,
        MEASURING_RESISTANCE                        = 2,
        NORMAL                                      = 3,
        DISCHARGE_MODE                              = 4,
        DISCHARGE_MEASURING_RESISTANCE              = 5,
        Fail                                        = 20,
        Fault                                       = 21
    }
}
