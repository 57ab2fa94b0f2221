/*
 * Lists the kinds of alarm standard, from DC voltage and current through cell measurements to
 * equalizing charge and device faults, with NONE as 0; explicit values keep each number fixed if
 * members move.
 */
namespace Pelbenix.Bms.DataAccessLayer.Alarm
{
    public enum AlarmStandardCode
    {
        NONE                        = 0,
        DcVolt                      = 1,
        DcCurrent                   = 2,
        Charge                      = 3,
        DisCharge                   = 4,
        CellVolt                    = 5,
        CellResist                  = 6,
        CellTemp                    = 7,
        AmbientTemp                 = 8,
        CellSiemens                 = 9,
        NeedEqualizingCharge        = 10,
        DeviceBrokenOrMisconnect    = 11
    }
}
