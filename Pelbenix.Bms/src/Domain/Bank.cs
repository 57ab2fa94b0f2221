/*
 * Describes one battery bank as a protobuf-serializable aggregate, together with its descriptive
 * details and its latest DC and ambient readings. Bank creates its BankInfo, AlarmStandards,
 * AlarmSummary and CellStatistic objects lazily, so reading those properties never returns null.
 * It also stamps its own Id into BankInfo and AlarmStandards whenever they are created or
 * assigned. The value-type readings keep their time as a long behind a computed Time property:
 * BankDc and BankInfo store DateTime ticks, while AmbientTemp uses the Unix-timestamp helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


using ProtoBuf;
using Pelbenix.Time;

namespace Pelbenix.Bms.Domain
{
    [ProtoContract]
    public class Bank
    {
        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public string Name { get; set; }

        [ProtoMember(3)]
        public int NumOfCells { get; set; }

        BankInfo _bankInfo;
        [ProtoMember(4)]
        public BankInfo BankInfo
        {
            // Created on first read, with BankId copied from Id. The copy happens only at creation
            // or assignment, so changing Id afterwards leaves BankInfo.BankId and
            // AlarmStandards.BankId with the old value; set Id first.
            get { return _bankInfo ?? (_bankInfo = new BankInfo { BankId = Id}); }
            // The stamp dereferences the assigned value, so only a non-null BankInfo may be
            // assigned; the AlarmStandards setter has the same rule.
            set { _bankInfo = value; _bankInfo.BankId = Id; }
        }

        [ProtoMember(5)]
        public DeviceInfo DeviceInfo { get; set; }

        AlarmStandards _alarmStandard;
        [ProtoMember(6)]
        public AlarmStandards AlarmStandards
        {
            get { return _alarmStandard ?? (_alarmStandard = new AlarmStandards { BankId = Id}); }
            set { _alarmStandard = value; _alarmStandard.BankId = Id; }
        }

        AlarmSummary _alarmSummary;
        [ProtoMember(7)]
        public AlarmSummary AlarmSummary
        {
            // Unlike the two properties above, these lazily created objects receive no bank id.
            get => _alarmSummary ?? (_alarmSummary = new AlarmSummary());
            set => _alarmSummary = value;
        }

        CellStatistic _cellStatistic;

        [ProtoMember(8)]
        public CellStatistic CellStatistic
        {
            get => _cellStatistic ?? (_cellStatistic = new CellStatistic());
            set => _cellStatistic = value;
        }

        [ProtoMember(9)]
        public BankDc BankDc { get; set; }

        [ProtoMember(10)]
        public AmbientTemp AmbientTemp { get; set; }

        [ProtoMember(11)]
        public string Path { get; set; }

        [ProtoMember(12)] 
        public int Oid { get; set; }

        [ProtoMember(13)] 
        public Guid SiteId { get; set; }

        /// <summary> 연결된 방전 </summary>
        [ProtoMember(14)]
        public Guid DischargeId { get; set; }

        /// <summary> 균등충전 필요함 (배터리뱅크 개별 지정 플래그) </summary>
        [ProtoMember(15)]
        public bool NeedEqualizingCharge { get; set; }

        [ProtoMember(16)]
        public DeviceChannel DeviceChannel { get; set; }

        [ProtoMember(17)]
        public DryIo DryIo { get; set; }

        /// <summary>
        /// Has no ProtoMember attribute, so the cell list is not serialized with the bank and stays
        /// null unless assigned.
        /// </summary>
        public List<Cell> CellList { get; set; }

        /// <summary> 뱅크 단위로 관리되는 셀 정보 </summary>
        [ProtoMember(18)]
        public List<CellInfo> CellInfoList { get; set; }

        /// <summary>
        /// Reading the bank state creates an empty AlarmSummary if none exists, so a missing
        /// summary object does not stop this read.
        /// </summary>
        public State State => AlarmSummary.State;
        

        /// <summary>
        /// The BankInfo section always prints something, because its getter creates an instance
        /// when none is set.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();

            builder
                .AppendFormat("Id        : {0}.", Id).AppendLine()
                .AppendFormat("Name      : {0}.", Name).AppendLine()
                .AppendFormat("NumOfCell : {0}.", NumOfCells).AppendLine()
                .AppendFormat("Oid       : {0}.", Oid).AppendLine()
                .AppendLine($"========= Bank Info ========")
                .Append(BankInfo).AppendLine()
                .AppendLine($"========= Device Info ========")
                .Append(DeviceInfo).AppendLine()
                .Append(BankDc).AppendLine()
                .Append(AmbientTemp).AppendLine()
                ;

            return builder.ToString();
        }

        /// <summary>
        /// Public field outside the protobuf contract that starts as an empty list for each new
        /// Bank, so callers can add ripple values without a null check.
        /// </summary>
        public List<double> RippleList = new List<double>();
    }

    /// <summary>
    /// Descriptive bank details. BankId is not serialized and is filled in by Bank.
    /// </summary>
    [ProtoContract]
    public class BankInfo
    {
        public Guid BankId { get; set; }

        /// <summary> 셀 제조사 모델 명  </summary>
        [ProtoMember(1)]
        public string Model { get; set; }

        /// <summary> 셀 총 전압 V </summary>
        [ProtoMember(2)]
        public double BatteryVoltage { get; set; }

        /// <summary> 셀 용량 Ah </summary>
        [ProtoMember(3)]
        public double Capacity { get; set; }

        /// <summary> 설치 장소 </summary>
        [ProtoMember(4)]
        public string Location { get; set; }

        /// <summary> 설치 일자 </summary>
        [ProtoMember(5)]
        public DateTime InstallDate { get; set; }

        /// <summary> 제조사 </summary>
        [ProtoMember(6)]
        public string Manufacture { get; set; }

        /// <summary> 제조 일자 </summary>
        [ProtoMember(7)]
        public DateTime ManufactureDate { get; set; }

        /// <summary> 고객사 </summary>
        [ProtoMember(8)]
        public string CustomerName { get; set; }

        /// <summary> Memo </summary>
        [ProtoMember(9)]
        public string Memo { get; set; }

        /// <summary> TimeStamp </summary>
        [ProtoMember(10)]
        public long Timestamp { get; set; }

        [ProtoMember(11)]
        public int? AmbientTempCellNumber { get; set; }

        [ProtoMember(12)]
        public string FirmwareVersion { get; set; }
        
        /// <summary> 부동충전 사용 여부(DR-2000) </summary>
        [ProtoMember(13)]
        public bool FloatingCharging { get; set; }


        /// <summary>
        /// Timestamp holds DateTime ticks rather than a Unix timestamp as in the alarm settings, so
        /// Time round-trips exactly through Ticks.
        /// </summary>
        public DateTime Time { get => new DateTime(Timestamp); set => Timestamp = value.Ticks; }

        /// <summary> 업데이트 할때마다 업데이트 타임을 현재 시간으로 업데이트 해야 함. 이 함수를 활용 하면 간편 </summary>
        public void UpdateTime() => Timestamp = DateTime.Now.Ticks;
    }

    /// <summary>
    /// A lightweight pair of a bank's id and name.
    /// </summary>
    [ProtoContract]
    public class BankId
    {
        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public string Name { get; set; }
    }

    /// <summary>
    /// Latest DC reading of a bank, with a high/low state for voltage and for current, plus ripple
    /// sample arrays that stay null unless assigned.
    /// </summary>
    [ProtoContract]
    public struct BankDc
    {
        [ProtoMember(1)]
        public double Voltage;

        [ProtoMember(2)]
        public double Current;

        [ProtoMember(3)]
        public double Ripple;

        [ProtoMember(4)]
        public HighLowState VoltState;

        [ProtoMember(5)]
        public HighLowState CurrState;

        [ProtoMember(6)]
        public long Ticks;

        /// <summary> 리플전압 </summary>
        [ProtoMember(7)]
        public double[] RippleVoltage;

        /// <summary> 리플전류 </summary>
        [ProtoMember(8)]
        public double[] RippleCurrent;

        /// <summary> 충전전류 </summary>
        [ProtoMember(9)]
        public double FloatCurrent;

        /// <summary>
        /// Ticks holds raw DateTime ticks. ToString prints the time to the millisecond after the
        /// values, so voltage 52.1 and current -3.4 appear as 52.1V, -3.4A.
        /// </summary>
        public DateTime Time { get => new DateTime(Ticks); set => Ticks = value.Ticks; }

        public override string ToString()
            => $"BankDc : {Voltage}V, {Current}A, {Ripple}R, {Time:yyyy-MM-dd HH:mm:ss.fff}";
    }

    [ProtoContract]
    public struct AmbientTemp
    {
        [ProtoMember(1)]
        public double Value { get; set; }

        [ProtoMember(2)]
        public HighLowState State;

        [ProtoMember(3)]
        public long Timestamp;

        /// <summary>
        /// Uses the Unix-timestamp conversion, unlike BankDc, which stores raw ticks.
        /// </summary>
        public DateTime Time { get => TimeConvert.TimeFromUnixTimestamp(Timestamp); set => Timestamp = TimeConvert.UnixTimestampFromDateTime(value); }

        public override string ToString()
            => $"AmbientTemp : {Value}C, {Time}";

        // 주변온도 대체여부(셀 온도를 주변온도로 대체)
        public bool IsCellValue { get; set; }
    }

}
