/*
 * Process states an alarm item can be marked with, Unknown being 0.
 */
namespace Pelbenix.Bms.Domain
{
    public enum AlarmProcessState
    {
        Unknown  = 0,
        Custom   = 1,
        Outbreak = 2,
        Checked  = 3,
        Fixing   = 4,
        Clear    = 5,
        Delete   = 6
    }
}
