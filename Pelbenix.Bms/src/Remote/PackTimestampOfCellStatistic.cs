using ProtoBuf;

namespace Pelbenix.Bms.Remote
{
    /// <summary>
    /// 셀의 통계 데이터의 Timestamp를 기록합니다.
    /// </summary>
    [ProtoContract]
    public struct PackTimestampOfCellStatistic
    {
        /// <summary>
        /// Per-category timestamps letting clients fetch only changed cell statistics.
        /// </summary>
        [ProtoMember(1)]
        public long CellVoltTimestamp;  // Cell 전압 TimeStamp
        [ProtoMember(2)]
        public long CellTempTimestamp;  // Cell 온도 TimeStamp
        [ProtoMember(3)]
        public long CellResistTimestamp;  // Cell 내부저항 TimeStamp

        public PackType DataType { get { return PackType.PackTimestampOfCellStatistic; } }
    }
}
