/*
 * Holds the per-bank alarm thresholds and moves them between a protobuf-serializable object and
 * database rows. AlarmStandards keeps one settings value per measured quantity. SetDbData fills
 * one slot from a row, chosen by the row's code. ToDbItems turns every slot back into rows stamped
 * with BankId. The nested structs store limits, enable flags and a change timestamp; the
 * resistance and siemens structs derive absolute limits from a reference value and percentages.
 * Every struct exposes its timestamp as a DateTime through a computed Time property that is not
 * serialized.
 */
using System;
using System.Linq;
using System.Text;
using ProtoBuf;
using Pelbenix.Bms.DataAccessLayer.Alarm;
using Pelbenix.Time;

namespace Pelbenix.Bms.Domain
{
    /// <summary>
    /// Alarm settings for one bank. The struct-valued slots start as default values, so an unset
    /// slot reads as disabled with zero limits until SetDbData or deserialization fills it.
    /// </summary>
    [ProtoContract]
    public class AlarmStandards
    {
        [ProtoMember(1)] public HighLowAlarmStandard DcVoltage { get; set; }

        [ProtoMember(2)] public HighLowAlarmStandard DcCurrent { get; set; }

        [ProtoMember(3)] public DetectStandard Charge { get; set; }

        [ProtoMember(4)] public DetectStandard Discharge { get; set; }

        [ProtoMember(5)] public HighLowAlarmStandard CellVoltage { get; set; }

        [ProtoMember(6)] public ResistanceAlarmStandard CellResistance { get; set; }

        [ProtoMember(7)] public HighLowAlarmStandard CellTemperature { get; set; }

        [ProtoMember(8)] public HighLowAlarmStandard AmbientTemperature { get; set; }

        [ProtoMember(9)] public SiemensAlarmStandard CellSiemens { get; set; }
        
        [ProtoMember(10)] 
        public LowAlarmStandard NeedEqualizingCharge { get; set; }

        /// <summary>
        /// These two counters carry no ProtoMember attribute, so deserialization does not carry
        /// them and ToDbItems does not write them to rows.
        /// </summary>
        public short ModAlarmStateWarning = 0;

        public short ModAlarmStateFail = 0;

        /// <summary>
        /// Not part of the protobuf contract. Bank's AlarmStandards property sets it from Bank.Id,
        /// and ToDbItems copies it into every row, so it must be set before rows are produced.
        /// </summary>
        public Guid BankId { get; set; }

        /// <summary>
        /// Builds multi-line debug text with a heading before each printed slot, relying on each
        /// struct's own ToString.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();

            builder
                .AppendLine($"==Alarm standard==")
                .AppendLine($"- DC Voltage -")
                .Append(DcVoltage).AppendLine()
                .AppendLine($"- Charge -")
                .Append(Charge).AppendLine()
                .AppendLine($"- Dis charge -")
                .Append(Discharge).AppendLine()
                .AppendLine($"- Cell Voltage -")
                .Append(CellVoltage).AppendLine()
                .AppendLine($"- Cell Resistance -")
                .Append(CellResistance).AppendLine()
                .AppendLine($"- Cell Temperature -")
                .Append(CellTemperature).AppendLine()
                ;
            return builder.ToString();
        }

        /// <summary>
        /// Fills exactly one slot from a database row, picking both the slot and the conversion
        /// (high/low, detect, resistance, siemens or low-only) from item.Code. A row with an
        /// unlisted code is ignored, and a later row with the same code overwrites the earlier one,
        /// so loading a bank means calling this once per stored row.
        /// </summary>
        public void SetDbData(AlarmStandardsDbItem item)
        {
            switch (item.Code)
            {
                case AlarmStandardCode.DcVolt:
                    DcVoltage = item.ToHighLow();
                    break;

                case AlarmStandardCode.DcCurrent:
                    DcCurrent = item.ToHighLow();
                    break;

                case AlarmStandardCode.Charge:
                    Charge = item.ToDetect();
                    break;

                case AlarmStandardCode.DisCharge:
                    Discharge = item.ToDetect();
                    break;

                case AlarmStandardCode.CellVolt:
                    CellVoltage = item.ToHighLow();
                    break;

                case AlarmStandardCode.CellResist:
                    CellResistance = item.ToResist();
                    break;

                case AlarmStandardCode.CellTemp:
                    CellTemperature = item.ToHighLow();
                    break;

                case AlarmStandardCode.AmbientTemp:
                    AmbientTemperature = item.ToHighLow();
                    break;

                case AlarmStandardCode.CellSiemens:
                    CellSiemens = item.ToSiemens();
                    break;
                
                case AlarmStandardCode.NeedEqualizingCharge:
                    NeedEqualizingCharge = item.ToLow();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Produces ten rows in a fixed order, one for each code that SetDbData handles, each
        /// tagged with BankId, so every row maps back to the same slot through SetDbData.
        /// </summary>
        public AlarmStandardsDbItem[] ToDbItems()
        {
            return new AlarmStandardsDbItem[]
            {
                AlarmStandardsDbItem.Parse(BankId, AlarmStandardCode.DcVolt, DcVoltage),
                AlarmStandardsDbItem.Parse(BankId, AlarmStandardCode.DcCurrent, DcCurrent),
                AlarmStandardsDbItem.Parse(BankId, AlarmStandardCode.Charge, Charge),
                AlarmStandardsDbItem.Parse(BankId, AlarmStandardCode.DisCharge, Discharge),
                AlarmStandardsDbItem.Parse(BankId, AlarmStandardCode.CellVolt, CellVoltage),
                AlarmStandardsDbItem.Parse(BankId, AlarmStandardCode.CellResist, CellResistance),
                AlarmStandardsDbItem.Parse(BankId, AlarmStandardCode.CellTemp, CellTemperature),
                AlarmStandardsDbItem.Parse(BankId, AlarmStandardCode.AmbientTemp, AmbientTemperature),
                AlarmStandardsDbItem.Parse(BankId, AlarmStandardCode.CellSiemens, CellSiemens),
                AlarmStandardsDbItem.Parse(BankId, AlarmStandardCode.NeedEqualizingCharge, NeedEqualizingCharge)
            };
        }
    }



    /// <summary>
    /// Resistance alarm settings: a reference resistance plus warning and fail percentages, from
    /// which absolute limits are computed on demand rather than stored.
    /// </summary>
    [ProtoContract]
    public struct ResistanceAlarmStandard
    {
        [ProtoMember(1)] public bool IsEnable;
        [ProtoMember(3)] public int OhmFailLimit;
        [ProtoMember(4)] public int OhmWarnLimit;


        double _resistRef;
        /// <summary>
        /// Every assignment through this property is rounded to three decimals, so 0.12345 becomes
        /// 0.123, and FailLimit and WarnLimit are then computed from the rounded reference.
        /// </summary>
        [ProtoMember(2)] public double ResistRef { get { return _resistRef; }
            set {
                _resistRef = Math.Round(value, 3);
            }
        }


        [ProtoMember(5)] public long Timestamp;


        /// <summary>
        /// True only for a positive reference. With a zero or negative reference, both derived
        /// limits fall back to 100.0.
        /// </summary>
        public bool HasResistRef => ResistRef > 0;

        /// <summary>
        /// Worked example: with ResistRef 0.25 and OhmFailLimit 120, GetResistanceValue gives 120 *
        /// 0.25 / 100 = 0.3. With ResistRef 0 it returns the fixed 100.0 whatever the percentage.
        /// </summary>
        public double FailLimit => GetResistanceValue(ResistRef, OhmFailLimit);

        public double WarnLimit => GetResistanceValue(ResistRef, OhmWarnLimit);

        public DateTime Time { get => TimeConvert.TimeFromUnixTimestamp(Timestamp); set => Timestamp = TimeConvert.UnixTimestampFromDateTime(value); }

        /// <summary>
        /// 저항알람기준치 = 기준저항 * 알람기준 (%) / 100
        /// </summary>
        public static double GetResistanceValue(double resistRef, int ohm)
            => resistRef <= 0.0 ? 100.0 : Math.Round((ohm * resistRef) / 100.0, 3);
        
        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.AppendFormat("Warn : {0}, Fail: {1} - {2}", WarnLimit, FailLimit, Time);

            return builder.ToString();
        }

        /// <summary>
        /// Recomputes the FAIL or WARNING limit the same way FailLimit and WarnLimit do; any other
        /// state yields 0.
        /// </summary>
        public double GetValue(State state)
        {
            switch (state)
            {
                case State.FAIL:
                    return GetResistanceValue(ResistRef, OhmFailLimit);
                case State.WARNING:
                    return GetResistanceValue(ResistRef, OhmWarnLimit);
            }
            return 0;
        }
    }

    /// <summary>
    /// Siemens alarm settings, built like the resistance settings: a reference value with warning
    /// and fail percentages, plus a conversion from a measured value back to a percentage of the
    /// reference.
    /// </summary>
    [ProtoContract]
    public struct SiemensAlarmStandard
    {
        [ProtoMember(1)] public bool IsEnable;

        [ProtoMember(2)] public double SiemensRef { get; set; }

        [ProtoMember(3)] public int WarnPer { get; set; }

        [ProtoMember(4)] public int FailPer { get; set; }
        
        [ProtoMember(5)] public long Timestamp;

        public bool HasSiemensRef => SiemensRef > 0;

        public double WarnLimit => GetSiemensValue(SiemensRef, WarnPer);

        public double FailLimit => GetSiemensValue(SiemensRef, FailPer);



        /// <summary>
        /// Returns the given percentage of the reference, rounded to three decimals: siemensRef
        /// 1200 and per 80 give 80 * 1200 / 100 = 960. Unlike the resistance version, a zero or
        /// negative reference yields 0 rather than 100.
        /// </summary>
        public static double GetSiemensValue(double siemensRef, double per)
            => siemensRef <= 0.0 ? 0 : Math.Round((per * siemensRef) / 100.0, 3);


        /// <summary>
        /// Inverse of GetSiemensValue, rounded to one decimal: a reading of 960 against a reference
        /// of 1200 gives 80.0 percent. A non-positive reference returns 0, which also keeps the
        /// division from running with a zero divisor.
        /// </summary>
        public double GetPerValue(double value)
            => SiemensRef <= 0.0 ? 0 : Math.Round((value * 100.0) / SiemensRef, 1);

        public DateTime Time { get => TimeConvert.TimeFromUnixTimestamp(Timestamp); set => Timestamp = TimeConvert.UnixTimestampFromDateTime(value); }
        public override string ToString()
        {
            var builder = new StringBuilder();

            builder
                .AppendFormat("{0} - {1} ", IsEnable, Time)
                .AppendLine();
            builder.AppendFormat("Warn : {0}(S), Fail: {1}(S)", WarnLimit, FailLimit)
                .AppendLine();

            return builder.ToString();
        }

        /// <summary>
        /// Returns the derived fail or warning limit for those two states and 0 for any other
        /// state.
        /// </summary>
        public double GetValue(State state)
        {
            switch (state)
            {
                case State.FAIL:
                    return FailLimit;
                case State.WARNING:
                    return WarnLimit;
            }
            return 0;
        }
    }

    /// <summary>
    /// Two-sided limits for one measured quantity: an over limit and a warning limit on each side.
    /// Each setter rounds to three decimals, so 2.2456 is stored as 2.246.
    /// </summary>
    [ProtoContract]
    public struct HighLowAlarmStandard
    {
        [ProtoMember(1)] public bool IsEnable;

        double _highOverLimit;
        [ProtoMember(2)]
        public double HighOverLimit
        {
            get { return _highOverLimit; }
            set { _highOverLimit = Math.Round(value, 3); }
        }


        double _highWarnLimit;
        [ProtoMember(3)]
        public double HighWarningLimit { get { return _highWarnLimit; } set { _highWarnLimit = Math.Round(value, 3); } }

        double _lowWarnLimit;
        [ProtoMember(4)]
        public double LowWarningLimit { get { return _lowWarnLimit; } set { _lowWarnLimit = Math.Round(value, 3); } }

        double _lowOverLimit;
        [ProtoMember(5)]
        public double LowOverLimit { get { return _lowOverLimit; } set { _lowOverLimit = Math.Round(value, 3); } }

        [ProtoMember(6)] public long Timestamp;

        public DateTime Time { get => TimeConvert.TimeFromUnixTimestamp(Timestamp); set => Timestamp = TimeConvert.UnixTimestampFromDateTime(value); }

        public override string ToString()
        {
            var builder = new StringBuilder();

            builder
                .AppendFormat("{0} - {1} ", IsEnable, Time)
                .AppendLine();
            builder.AppendFormat("High - Over {0}, Warn: {1}", HighOverLimit, HighWarningLimit)
                .AppendLine();
            builder.AppendFormat("Low  - Over {0}, Warn: {1}", LowOverLimit, LowWarningLimit)
                .AppendLine();

            return builder.ToString();
        }

        /// <summary>
        /// Maps each of the four out-of-range states to its stored limit; any other state returns
        /// 0.
        /// </summary>
        public double GetValue(HighLowState state)
        {
            switch (state)
            {
                case HighLowState.HIGH_OVER:
                    return HighOverLimit;
                case HighLowState.LOW_OVER:
                    return LowOverLimit;
                case HighLowState.HIGH_WARN:
                    return HighWarningLimit;
                case HighLowState.LOW_WARN:
                    return LowWarningLimit;
            }
            return 0;
        }
    }


    /// <summary>
    /// Enable flag with a detect value and a release value. Unlike the high/low limits, these are
    /// stored exactly as assigned, without rounding.
    /// </summary>
    [ProtoContract]
    public struct DetectStandard
    {
        [ProtoMember(1)] public bool IsEnable;

        [ProtoMember(2)] public double Detect;

        [ProtoMember(3)] public double Release;

        [ProtoMember(4)] public long Timestamp;

        public DateTime Time { get => TimeConvert.TimeFromUnixTimestamp(Timestamp); set => Timestamp = TimeConvert.UnixTimestampFromDateTime(value); }

        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.AppendFormat("Detect      : {0}", Detect).AppendLine();
            builder.AppendFormat("Release     : {0}", Release).AppendLine();
            builder.AppendFormat("Change Time : {0}", Time);

            return builder.ToString();
        }
    }
    
    /// <summary>
    /// One-sided setting with only a low over limit, used for the equalizing-charge slot.
    /// LowOverLimit is stored without rounding.
    /// </summary>
    [ProtoContract]
    public struct LowAlarmStandard
    {
        [ProtoMember(1)] public bool IsEnable;

        [ProtoMember(2)] public double LowOverLimit;

        [ProtoMember(3)] public long Timestamp;

        public DateTime Time { get => TimeConvert.TimeFromUnixTimestamp(Timestamp); set => Timestamp = TimeConvert.UnixTimestampFromDateTime(value); }

        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.AppendFormat("LowOver      : {0}", LowOverLimit).AppendLine();
            builder.AppendFormat("Change Time : {0}", Time);

            return builder.ToString();
        }
    }
}
