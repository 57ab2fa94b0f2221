/*
 * Builds SNMP object identifiers under the enterprise arc 1.3.6.1.4.1.33558, with the BMS subtree
 * at .10 and one arc per bank taken from bank.Oid. Bank alarms sit under bank.2 and cell alarms
 * under bank.3.cellNo, each followed by a category number. The bank and cell trap builders use
 * these as the OID of the trap's variable binding.
 */
using Lextm.SharpSnmpLib;
using System.Collections.Generic;
using System.Linq;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Module.Snmpd
{
    static class Oid
    {
        /// <summary>
        /// The same prefix is hard-coded as a uint array in each GetOid and formatted into the
        /// scalar OIDs in SnmpdInfo.cs, so polled and trapped OIDs stay aligned only while all
        /// copies match.
        /// </summary>
        public const string BmsOid = "1.3.6.1.4.1.33558.10";
        public static readonly ObjectIdentifier EntOid = new ObjectIdentifier(new uint[] { 1, 3, 6, 1, 4, 1, 33558 });

        public static ObjectIdentifier GetOid(Bank bank)
        {
            // For bank.Oid 5 this gives 1.3.6.1.4.1.33558.10.5, the bank's root with no table arc;
            // discharge traps use it.
            return new ObjectIdentifier(new List<uint>(new uint[] { 1, 3, 6, 1, 4, 1, 33558, 10 })
            {
                (uint) bank.Oid
            }.ToArray());
        }

        /// <summary>
        /// The bank alarm OID is bank, then 2, then the category. DcVoltage gives .10.5.2.1;
        /// any other category ends at .2.
        /// </summary>
        public static ObjectIdentifier GetOid(Bank bank, AlarmBankSubCategory category)
        {
            List<uint> list = new List<uint>(new uint[] { 1, 3, 6, 1, 4, 1, 33558, 10 });
            list.Add((uint)bank.Oid);
            list.Add(2);
            switch (category)
            {
                case AlarmBankSubCategory.DcVoltage:
                    list.Add(1);
                    break;
                case AlarmBankSubCategory.BottomVoltageLow:
                    list.Add(2);
                    break;
            }

            return new ObjectIdentifier(list.ToArray());
        }

        /// <summary>
        /// For bank 5, cell 12 and VoltageLow the result is ...33558.10.5.3.12.3; a category with
        /// no case leaves the OID ending at .3.12.
        /// </summary>
        internal static ObjectIdentifier GetOid(Bank bank, int cellNo, AlarmCellSubCategory category)
        {
            List<uint> list = new List<uint>(new uint[] { 1, 3, 6, 1, 4, 1, 33558, 10 });
            {
                list.Add((uint)bank.Oid);
                list.Add(3);
                list.Add((uint)cellNo);
                switch (category)
                {
                    case AlarmCellSubCategory.CellVolt:
                        list.Add(1);
                        break;
                    case AlarmCellSubCategory.CellResistance:
                        list.Add(2);
                        break;
                    case AlarmCellSubCategory.VoltageLow:
                        list.Add(3);
                        break;
                }
            }

            return new ObjectIdentifier(list.ToArray());
        }
    }
}
