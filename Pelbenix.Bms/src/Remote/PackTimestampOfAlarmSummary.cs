using ProtoBuf;

namespace Pelbenix.Bms.Remote
{
    /// <summary>
    /// 요약 알람 데이터의 Timestamp를 기록합니다.
    /// </summary>
    [ProtoContract]
    public struct PackTimestampOfAlarmSummary
    {
        /// <summary>
        /// Field numbers set the wire format; renumbering breaks older clients.
        /// </summary>
        [ProtoMember(1)] public long DcVoltTimestamp;  // DC 전압 TimeStamp
        [ProtoMember(2)] public long DcCurrentTimestamp;  // DC 전류 총합 TimeStamp
        [ProtoMember(3)] public long AmbientTempTimestamp;  // 챔버 온도 TimeStamp
        [ProtoMember(4)] public long CellVoltTimestamp;  // Cell 전압 TimeStamp
        [ProtoMember(5)] public long CellTempTimestamp;  // Cell 온도 TimeStamp
        [ProtoMember(6)] public long CellResistTimestamp;  // Cell 내부저항 TimeStamp

        public PackType DataType { get { return PackType.PackTimestampOfAlarmSummary; } }
    }
}
