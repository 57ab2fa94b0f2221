/*
 * Publishes one battery bank's alarm thresholds and alarm states as read-only SNMP scalars under
 * 1.3.6.1.4.1.33558.10.{bank.Oid}.4. BankAlarmTable builds one scalar per leaf, indices 1 to 16,
 * and every scalar shares the same Bank instance. The table hands these scalars to the
 * SharpSnmpLib pipeline through Objects. Each getter reads the bank when a request arrives, so
 * answers follow whatever the Bank object holds at that moment, and every value is sent as an
 * OctetString. Leaves 1 to 14 are numeric limits formatted with the invariant culture, leaves 15
 * and 16 are letter codes P, W or F, and every setter throws AccessFailureException so SET
 * requests are refused.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;
using System;
using System.Collections.Generic;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Module.Snmpd
{
    /// <summary>
    /// Create one table per bank: each OID embeds bank.Oid, so two banks with the same Oid would
    /// produce identical identifiers.
    /// </summary>
    public class BankAlarmTable : TableObject
    {
        /// <summary>
        /// Holds the scalars in the order of their OID leaf index, 1 first and 16 last; keep that
        /// order when adding a leaf.
        /// </summary>
        private readonly IList<ScalarObject> _elements = new List<ScalarObject>();

        public BankAlarmTable(Bank bank, Option option)
        {
            // Each constructor computes its OID once from bank.Oid, so a bank with Oid 2 gives
            // this scalar the id 1.3.6.1.4.1.33558.10.2.4.1.0. A later change to bank.Oid does not
            // move scalars that are already built.
            _elements.Add(new BankVoltageHigh(bank));
            _elements.Add(new BankVoltageLow(bank));
            _elements.Add(new BankCurrentHigh(bank));
            _elements.Add(new BankCurrentLow(bank));
            _elements.Add(new CellVoltageHigh(bank));
            _elements.Add(new CellVoltageLow(bank));
            _elements.Add(new CellTempHigh(bank));
            _elements.Add(new CellIRWarning(bank));
            _elements.Add(new CellIRFail(bank));
            _elements.Add(new DischargeCurrentDetect(bank));
            _elements.Add(new DischargeCurrentRelease(bank));
            _elements.Add(new CellTempLow(bank));
            _elements.Add(new AmbientTempHigh(bank));
            _elements.Add(new AmbientTempLow(bank));
            // Leaf 15 is a combined summary string rather than a threshold, and leaf 16 is the
            // bank's overall alarm state.
            _elements.Add(new BankAkarm(bank));
            _elements.Add(new AlarmStatus(bank));
        }

        /// <summary>
        /// Read by the SharpSnmpLib pipeline to find the scalar whose id matches a request; it
        /// returns the list itself, not a copy.
        /// </summary>
        protected override IEnumerable<ScalarObject> Objects
        {
            get { return _elements; }
        }
    }


    /// <summary>
    /// Leaf 4.1 is the DC voltage high limit; the trailing .0 is the usual SNMP instance suffix for
    /// a scalar.
    /// </summary>
    internal class BankVoltageHigh : ScalarObject
    {
        private readonly Bank _bank;

        public BankVoltageHigh(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.4.1.0")
        {
            _bank = bank;
        }

        public override ISnmpData Data
        {
            // InvariantCulture keeps the decimal separator a dot whatever the host locale, so 56.4
            // is sent as the text "56.4", not "56,4".
            get { return new OctetString(_bank.AlarmStandards.DcVoltage.HighOverLimit.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

            // Throwing here makes the pipeline answer a SET with an access failure, so no SNMP
            // write can alter a threshold.
            set { throw new AccessFailureException(); }
        }
    }

    /// <summary>
    /// Leaf 4.2 is the DC voltage low limit; the threshold leaves up to 4.14 follow this pattern,
    /// each reading a different AlarmStandards field.
    /// </summary>
    internal class BankVoltageLow : ScalarObject
    {
        private readonly Bank _bank;

        public BankVoltageLow(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.4.2.0")
        {
            _bank = bank;
        }

        public override ISnmpData Data
        {
            get { return new OctetString(_bank.AlarmStandards.DcVoltage.LowOverLimit.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

            set { throw new AccessFailureException(); }
        }
    }

    internal class BankCurrentHigh : ScalarObject
    {
        private readonly Bank _bank;

        public BankCurrentHigh(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.4.3.0")
        {
            _bank = bank;
        }

        public override ISnmpData Data
        {
            get { return new OctetString(_bank.AlarmStandards.DcCurrent.HighOverLimit.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

            set { throw new AccessFailureException(); }
        }
    }

    internal class BankCurrentLow : ScalarObject
    {
        private readonly Bank _bank;

        public BankCurrentLow(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.4.4.0")
        {
            _bank = bank;
        }

        public override ISnmpData Data
        {
            get { return new OctetString(_bank.AlarmStandards.DcCurrent.LowOverLimit.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

            set { throw new AccessFailureException(); }
        }
    }

    internal class CellVoltageHigh : ScalarObject
    {
        private readonly Bank _bank;

        public CellVoltageHigh(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.4.5.0")
        {
            _bank = bank;
        }

        public override ISnmpData Data
        {
            get { return new OctetString(_bank.AlarmStandards.CellVoltage.HighOverLimit.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

            set { throw new AccessFailureException(); }
        }
    }

    internal class CellVoltageLow : ScalarObject
    {
        private readonly Bank _bank;

        public CellVoltageLow(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.4.6.0")
        {
            _bank = bank;
        }

        public override ISnmpData Data
        {
            get { return new OctetString(_bank.AlarmStandards.CellVoltage.LowOverLimit.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

            set { throw new AccessFailureException(); }
        }
    }

    internal class CellTempHigh : ScalarObject
    {
        private readonly Bank _bank;

        public CellTempHigh(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.4.7.0")
        {
            _bank = bank;
        }

        public override ISnmpData Data
        {
            get { return new OctetString(_bank.AlarmStandards.CellTemperature.HighOverLimit.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

            set { throw new AccessFailureException(); }
        }
    }

    internal class CellIRWarning : ScalarObject
    {
        private readonly Bank _bank;

        public CellIRWarning(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.4.8.0")
        {
            _bank = bank;
        }

        /// <summary>
        /// Resistance has warn and fail limits instead of high and low bounds; leaf 4.8 sends the
        /// warn limit and 4.9 sends the fail limit.
        /// </summary>
        public override ISnmpData Data
        {
            get { return new OctetString(_bank.AlarmStandards.CellResistance.WarnLimit.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

            set { throw new AccessFailureException(); }
        }
    }

    internal class CellIRFail : ScalarObject
    {
        private readonly Bank _bank;

        public CellIRFail(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.4.9.0")
        {
            _bank = bank;
        }

        public override ISnmpData Data
        {
            get { return new OctetString(_bank.AlarmStandards.CellResistance.FailLimit.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

            set { throw new AccessFailureException(); }
        }
    }

    internal class DischargeCurrentDetect : ScalarObject
    {
        private readonly Bank _bank;

        public DischargeCurrentDetect(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.4.10.0")
        {
            _bank = bank;
        }

        public override ISnmpData Data
        {
            get
            {
                // Leaves 4.10 and 4.11 both read the Discharge settings: Detect here, and Release
                // in the next class.
                var d = _bank.AlarmStandards.Discharge;
                return new OctetString(d.Detect.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            set { throw new AccessFailureException(); }
        }
    }

    internal class DischargeCurrentRelease : ScalarObject
    {
        private readonly Bank _bank;

        public DischargeCurrentRelease(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.4.11.0")
        {
            _bank = bank;
        }

        public override ISnmpData Data
        {
            get
            {
                var d = _bank.AlarmStandards.Discharge;
                return new OctetString(d.Release.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            set { throw new AccessFailureException(); }
        }
    }

    /// <summary>
    /// Leaf 4.12 sits after the discharge leaves, so the cell temperature low limit is not next to
    /// its high counterpart at 4.7.
    /// </summary>
    internal class CellTempLow : ScalarObject
    {
        private readonly Bank _bank;

        public CellTempLow(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.4.12.0")
        {
            _bank = bank;
        }

        public override ISnmpData Data
        {
            get { return new OctetString(_bank.AlarmStandards.CellTemperature.LowOverLimit.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

            set { throw new AccessFailureException(); }
        }
    }

    internal class AmbientTempHigh : ScalarObject
    {
        private readonly Bank _bank;

        public AmbientTempHigh(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.4.13.0")
        {
            _bank = bank;
        }

        public override ISnmpData Data
        {
            get { return new OctetString(_bank.AlarmStandards.AmbientTemperature.HighOverLimit.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

            set { throw new AccessFailureException(); }
        }
    }

    internal class AmbientTempLow : ScalarObject
    {
        private readonly Bank _bank;

        public AmbientTempLow(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.4.14.0")
        {
            _bank = bank;
        }

        public override ISnmpData Data
        {
            get { return new OctetString(_bank.AlarmStandards.AmbientTemperature.LowOverLimit.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

            set { throw new AccessFailureException(); }
        }
    }

    /// <summary>
    /// Leaf 4.15 holds four comma-separated codes in a fixed order: DC voltage state, DC current
    /// state, ambient temperature state, then device protection state.
    /// </summary>
    internal class BankAkarm : ScalarObject
    {
        private readonly Bank _bank;

        public BankAkarm(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.4.15.0")
        {
            _bank = bank;
        }

        public override ISnmpData Data
        {
            get
            {
                var dcVoltage = "";
                var dcCurrent = "";
                var ambientTemp = "";
                var protState = "";

                // Maps a State to one letter: NORMAL to P, WARNING to W and FAIL to F. Any other
                // value also gives P, so an unrecognised state reads as normal.
                Func<State, string> func = (state) =>
                {
                    switch (state)
                    {
                        case State.NORMAL:
                            return "P";
                        case State.WARNING:
                            return "W";
                        case State.FAIL:
                            return "F";
                        default:
                            return "P";
                    }
                };
                dcVoltage = func(_bank.AlarmSummary.DcVoltage.State);
                dcCurrent = func(_bank.AlarmSummary.DcCurrent.State);
                ambientTemp = func(_bank.AlarmSummary.AmbientTemperature.State);
                // The two comparisons are joined by || before the conditional applies. protState
                // is therefore F when the device is in Fail or Fault, and P for every other
                // DeviceState.
                protState = _bank.DeviceInfo.DeviceState == DeviceState.Fail
                || _bank.DeviceInfo.DeviceState == DeviceState.Fault ? "F" : "P";

                // For example, DC voltage WARNING, DC current NORMAL, ambient FAIL and device
                // Fault give "W,P,F,F", while all normal gives "P,P,P,P". The text always contains
                // exactly three commas.
                return new OctetString($"{dcVoltage},{dcCurrent},{ambientTemp},{protState}");
            }

            set { throw new AccessFailureException(); }
        }
    }

    /// <summary>
    /// 电池段综合告警返回状态
    /// </summary>
    internal class AlarmStatus : ScalarObject
    {
        private readonly Bank _bank;

        public AlarmStatus(Bank bank) : base($"1.3.6.1.4.1.33558.10.{bank.Oid}.4.16.0")
        {
            _bank = bank;
        }

        public override ISnmpData Data
        {
            get
            {
                // This is the same State-to-letter rule as in BankAkarm, kept as a separate copy,
                // so a change to the mapping must be made in both places.
                Func<State, string> func = (state) =>
                {
                    switch (state)
                    {
                        case State.NORMAL:
                            return "P";
                        case State.WARNING:
                            return "W";
                        case State.FAIL:
                            return "F";
                        default:
                            return "P";
                    }
                };
                // Only the overall AlarmSummary.State is used, giving a single letter such as "W";
                // the per-category states play no part here.
                return new OctetString(func(this._bank.AlarmSummary.State));
            }

            set { throw new AccessFailureException(); }
        }
    }
}
