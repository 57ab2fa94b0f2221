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
        // BDS / IPQMS device reports it is waiting
        WAIT                                        = 6,
        // steps of the BQMS proxy's resistance-measurement state machine
        VC_SETTING                                  = 7,
        VC_SET_FINISHED                             = 8,
        VC_RESETTING                                = 9,
        CAN_RESETTING                               = 10,
        Fail                                        = 20,
        Fault                                       = 21,
        // device link up / down (LorraVan DeviceService)
        On                                          = 22,
        Off                                         = 23
    }
}
