/*
 * Top-level alarm scope, byte-sized: system, bank or cell.
 */
namespace Pelbenix.Bms.Domain
{
    public enum AlarmCategory : byte
    {
        System  = 0,
        Bank    = 1,
        Cell    = 2
    }
}
