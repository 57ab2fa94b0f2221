/*
 * Kinds of cell-level alarm as a byte; VoltageLow is 10.
 */
namespace Pelbenix.Bms.Domain
{
    public enum AlarmCellSubCategory : byte
    {
        Unknown     = 0,
        CellVolt    = 1,
        CellTemp    = 2,
        CellResistance = 3,
        VoltageLow     = 10
    }
}
