/*
 * Kinds of bank-level alarm, stored as a byte; BottomVoltageLow sits at 10, apart from the run 1
 * to 5.
 */
namespace Pelbenix.Bms.Domain
{
    public enum AlarmBankSubCategory : byte
    {
        Unknwon                  = 0,
        DcVoltage                = 1,
        DcCurrent                = 2,
        AmbientTemp              = 3,
        Discharge                = 4,
        NeedEqualizingCharge     = 5,
        BottomVoltageLow         = 10
    }
}
