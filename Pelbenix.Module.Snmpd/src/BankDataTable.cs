/*
 * Publishes a bank's total DC voltage and current as read-only SNMP scalars at leaves 2.1 and 2.2
 * under 1.3.6.1.4.1.33558.10.{bank.Oid}. Each getter reads bank.BankDc at request time and sends
 * the number as invariant-culture text in an OctetString. Setters throw AccessFailureException.
 */
using System.Collections.Generic;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Module.Snmpd
{
    /// <summary>
    /// 电池段数据
    /// </summary>
    internal class BankDataTable : TableObject
    {
        private readonly IList<ScalarObject> _elements = new List<ScalarObject>();

        public BankDataTable(Bank bank, Option option)
        {
            _elements.Add(new TotalVoltageObject(bank));
            _elements.Add(new TotalCurrentObject(bank));
        }

        protected override IEnumerable<ScalarObject> Objects
        {
            get { return _elements; }
        }
    }

    internal class TotalVoltageObject : ScalarObject
    {
        private readonly Bank _bank;

        public TotalVoltageObject(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.2.1.0")
        {
            _bank = bank;
        }

        public override ISnmpData Data
        {
            get
            {
                // BankDc is read fresh on every request; a voltage of 53.2 is sent as "53.2"
                // regardless of the host locale.
                var bankDc = _bank.BankDc;
                return new Lextm.SharpSnmpLib.OctetString(bankDc.Voltage.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            set
            {
                // Rejecting writes keeps this measurement leaf read-only for every SNMP manager.
                throw new AccessFailureException();
            }
        }
    }

    internal class TotalCurrentObject : ScalarObject
    {
        private readonly Bank _bank;

        public TotalCurrentObject(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.2.2.0")
        {
            _bank = bank;
        }

        public override ISnmpData Data
        {
            get
            {
                var bankDc = _bank.BankDc;
                return new Lextm.SharpSnmpLib.OctetString(bankDc.Current.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
