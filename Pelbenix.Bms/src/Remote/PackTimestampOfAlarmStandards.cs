/*
 * Holds ten long timestamps, one for each alarm-standard category, as protobuf fields 1 to 10, and
 * reports its own PackType through DataType.
 */
using ProtoBuf;

namespace Pelbenix.Bms.Remote
{
    [ProtoContract]
    public struct PackTimestampOfAlarmStandards
    {
        [ProtoMember(1)] public long DcVoltageTimestamp;
        [ProtoMember(2)] public long DcCurrentTimestamp;
        [ProtoMember(3)] public long ChargeTimestamp;
        [ProtoMember(4)] public long DischargeTimestamp;
        [ProtoMember(5)] public long CellVoltageTimestamp;
        [ProtoMember(6)] public long CellResistanceTimestamp;
        [ProtoMember(7)] public long CellTemperatureTimestamp;
        [ProtoMember(8)] public long AmbientTemperatureTimestamp;
        [ProtoMember(9)] public long CellSiemensTimestamp;
        [ProtoMember(10)] public long NeedEqualizingChargeTimestamp;

        /// <summary>
        /// DataType is a computed property without ProtoMember, so it is not serialized and always
        /// returns the same PackType.
        /// </summary>
        public PackType DataType { get { return PackType.PackTimestampOfAlarmStandards; } }
    }
}
