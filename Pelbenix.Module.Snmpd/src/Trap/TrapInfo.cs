/*
 * Routes an alarm to the bank or cell trap builder according to its AlarmCategory and passes
 * through that builder's result.
 */
using System.Text;
using Lextm.SharpSnmpLib;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Module.Snmpd.Trap
{
    public class TrapInfo
    {
        public static bool TryGet(Bank bank, AlarmItem item, Encoding encoding, out int entSpecificCode, out ObjectIdentifier oid, out OctetString msg)
        {
            switch (item.AlarmCategory)
            {
                case AlarmCategory.Bank:
                    return BankDataTrap.GetDcAlarmInfo(bank, item, encoding, out entSpecificCode, out oid, out msg);
                case AlarmCategory.Cell:
                    return CellDataTrap.GetCellAlarmInfo(bank, item, encoding, out entSpecificCode, out oid, out msg);
            }

            // Any other category yields false with null outputs, so the sender skips the trap for
            // every target.
            oid = null;
            entSpecificCode = 0;
            msg = null;
            return false;
        }
    }
}
