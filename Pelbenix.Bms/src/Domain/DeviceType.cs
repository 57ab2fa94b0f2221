namespace Pelbenix.Bms.Domain
{
    /// <summary>
    /// Stored as a byte. The values identify hardware variants, so appending new ones is safe but
    /// renumbering is not.
    /// </summary>
    public enum DeviceType : byte
    {
        UNKNOWN             =  0,
        PORTABLE            =  1,
        BQMS                =  2,
        DNP                 =  3,
        DNP_DY              =  4,
        BDS_PRO             =  5,
        BDS_ICOM            =  6,
        IPQMS               =  7,
        TWOCELL_BQMS        =  8,
        BQMS_V2_1           =  9,
        BQMS_V1_1           = 10,
        IPQMS_SNMP          = 11,
        BDS_SNMP            = 12,
        BMS3G_SNMP          = 13,
        BMS3G_SNMP_Ripple   = 14,
        BQMS12L             = 15,
        BQMS_V3             = 16,
        DnpLma              = 17,   // two-cell DNP monitor (LMA), polled by the DNPMS service
        DnpPms              = 18,   // two-cell DNP monitor (PMS), polled by the DNPMS service
        BCU                 = 20,
        FA200               = 21,
        TypeM2000SN         = 19,
        TypeM2000SNW        = 22,
        TypeM2000SNWP       = 23,
        TypeM1000SN         = 24,
        TypeM1000SNW        = 25,
        TypeGAlphaN5        = 26,
        TypeGAlphaN6        = 27,
        TypeGAlphaN7        = 28,
        POSEICO             = 29,
        // Named by Pelbenix.Module.DataService's own tests.
        BMS                 = 30,
        FCU                 = 31,
        // Device families named by LorraVan's DeviceService: CMU and GRS680 are served by the BQMS
        // proxy, the others through the central SNMP table.
        CMU                 = 32,
        GRS680              = 33,
        HMU                 = 34,
        ST                  = 35,
        TS                  = 36,
        TU                  = 37,
        NAU                 = 38
    }
}
