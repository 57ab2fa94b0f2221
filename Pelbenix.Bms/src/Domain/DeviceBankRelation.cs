/*
 * Declares an empty DeviceBankRelation class with no members or behavior.
 */
namespace Pelbenix.Bms.Domain
{
	public class DeviceBankRelation
	{
    }
}
