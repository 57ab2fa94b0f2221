/*
 * Holds one long timestamp for a bank's system log as protobuf field 1 and reports its PackType
 * through DataType.
 */
using ProtoBuf;

namespace Pelbenix.Bms.Remote
{
    /// <summary>
    /// 메시지 log의 Timestamp를 기록합니다.
    /// </summary>
    [ProtoContract]
    public struct PackTimestampOfSystemLog
    {
        [ProtoMember(1)]
        public long SystemLogTimestampOfBank;

        public PackType DataType { get { return PackType.PackTimestampOfSystemLog; } }
    }
}
