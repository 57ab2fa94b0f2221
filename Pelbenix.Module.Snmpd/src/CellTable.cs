/*
 * Publishes per-cell readings of one bank as read-only SNMP scalars under
 * 1.3.6.1.4.1.33558.10.{bank.Oid}.3.{cellNo}. Leaves 1 to 4 hold voltage, resistance, temperature
 * and a combined alarm string. One CellTable is built per cell number, and each scalar keeps the
 * shared Bank together with its cellNo. On every GET a scalar indexes bank.CellList with cellNo -
 * 1, because cell numbers start at 1 while the list starts at 0. Values are sent as
 * invariant-culture text in an OctetString, and every setter throws AccessFailureException.
 */
using System.Collections.Generic;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Module.Snmpd
{
    internal class CellTable : TableObject
    {
        private readonly IList<ScalarObject> _elements = new List<ScalarObject>();

        /// <summary>
        /// cellNo must lie between 1 and the number of cells in CellList. The constructor does not
        /// check this, so an out-of-range number only fails when a GET indexes the list.
        /// </summary>
        public CellTable(Bank bank, int cellNo, Option option)
        {
            _elements.Add(new CellVoltageObject(bank, cellNo));
            _elements.Add(new CellResistanceObject(bank, cellNo));
            _elements.Add(new CellTempObject(bank, cellNo));
            _elements.Add(new CellAlarmStatusObject(bank, cellNo));
        }

        protected override IEnumerable<ScalarObject> Objects
        {
            get { return _elements; }
        }
    }

    internal class CellVoltageObject : ScalarObject
    {
        private readonly Bank _bank;
        private readonly int _cellNo;

        /// <summary>
        /// For bank.Oid 2 and cellNo 3 this id is 1.3.6.1.4.1.33558.10.2.3.3.1.0, and the getter
        /// reads CellList[2].
        /// </summary>
        public CellVoltageObject(Bank bank, int cellNo) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.3.{cellNo}.1.0")
        {
            _bank = bank;
            _cellNo = cellNo;
        }

        public override ISnmpData Data
        {
            get
            {
                return new Lextm.SharpSnmpLib.OctetString(_bank.CellList[_cellNo - 1].Voltage.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            set
            {
                throw new AccessFailureException();
            }
        }
    }

    internal class CellResistanceObject : ScalarObject
    {
        private readonly Bank _bank;
        private readonly int _cellNo;

        public CellResistanceObject(Bank bank, int cellNo) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.3.{cellNo}.2.0")
        {
            _bank = bank;
            _cellNo = cellNo;
        }

        public override ISnmpData Data
        {
            get
            {
                var data = new Lextm.SharpSnmpLib.OctetString(_bank.CellList[_cellNo - 1].Resistance.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                // The check compares formatted text, so only a value that prints exactly as
                // "999.999" is rewritten to "99.999"; any other text passes through unchanged.
                if (data.ToString() == "999.999")
                {
                    data = new Lextm.SharpSnmpLib.OctetString("99.999");
                }
                return data;
            }

            set
            {
                throw new AccessFailureException();
            }
        }
    }

    internal class CellTempObject : ScalarObject
    {
        private readonly Bank _bank;
        private readonly int _cellNo;

        public CellTempObject(Bank bank, int cellNo) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.3.{cellNo}.3.0")
        {
            _bank = bank;
            _cellNo = cellNo;
        }

        public override ISnmpData Data
        {
            get
            {
                return new Lextm.SharpSnmpLib.OctetString(_bank.CellList[_cellNo - 1].Temperature.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            set
            {
                throw new AccessFailureException();
            }
        }
    }

    /// <summary>
    /// Leaf 4 returns three letters joined by commas in the order voltage, resistance, temperature.
    /// For example, HIGH_WARN voltage, NORMAL resistance and LOW_OVER temperature give "W,P,F".
    /// </summary>
    internal class CellAlarmStatusObject : ScalarObject
    {
        private readonly Bank _bank;
        private readonly int _cellNo;

        public CellAlarmStatusObject(Bank bank, int cellNo) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.3.{cellNo}.4.0")
        {
            _bank = bank;
            _cellNo = cellNo;
        }

        public override ISnmpData Data
        {
            get
            {
                var cellVoltageAlarm = "";
                var cellResistanceAlarm = "";
                var cellTempAlarm = "";

                // Voltage and temperature use HighLowState: either warn direction gives W and
                // either over state gives F, so the string does not say whether the reading was
                // high or low.
                switch (_bank.CellList[_cellNo - 1].Voltage.State)
                {
                    case HighLowState.NORMAL:
                        cellVoltageAlarm = "P";
                        break;
                    case HighLowState.HIGH_WARN:
                        cellVoltageAlarm = "W";
                        break;
                    case HighLowState.LOW_WARN:
                        cellVoltageAlarm = "W";
                        break;
                    case HighLowState.HIGH_OVER:
                        cellVoltageAlarm = "F";
                        break;
                    case HighLowState.LOW_OVER:
                        cellVoltageAlarm = "F";
                        break;
                    default:
                        cellVoltageAlarm = "P";
                        break;
                }

                // Resistance uses the plain State enum, like the bank-level alarms; in all three
                // switches an unmatched value falls through to P.
                switch (_bank.CellList[_cellNo - 1].Resistance.State)
                {
                    case State.NORMAL:
                        cellResistanceAlarm = "P";
                        break;
                    case State.WARNING:
                        cellResistanceAlarm = "W";
                        break;
                    case State.FAIL:
                        cellResistanceAlarm = "F";
                        break;
                    default:
                        cellResistanceAlarm = "P";
                        break;
                }

                switch (_bank.CellList[_cellNo - 1].Temperature.State)
                {
                    case HighLowState.NORMAL:
                        cellTempAlarm = "P";
                        break;
                    case HighLowState.HIGH_WARN:
                        cellTempAlarm = "W";
                        break;
                    case HighLowState.LOW_WARN:
                        cellTempAlarm = "W";
                        break;
                    case HighLowState.HIGH_OVER:
                        cellTempAlarm = "F";
                        break;
                    case HighLowState.LOW_OVER:
                        cellTempAlarm = "F";
                        break;
                    default:
                        cellTempAlarm = "P";
                        break;
                }

                // The result always has three letters and two commas, unlike the four-part bank
                // string at leaf 4.15.
                return new Lextm.SharpSnmpLib.OctetString($"{cellVoltageAlarm},{cellResistanceAlarm},{cellTempAlarm}");
            }

            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
