/*
 * Wraps a single long as protobuf field 1 so it can be sent as a pack; Create fills that field.
 */
using ProtoBuf;

namespace Pelbenix.Bms.Remote
{
    /// <summary>
    /// Int64형을 전달하기 위한 구조체.
    /// </summary>
    [ProtoContract]
    public struct PackInt64
    {
        [ProtoMember(1)]
        public long Value;

        public static PackInt64 Create(long value)
        {
            return new PackInt64 { Value = value };
        }
    }
}
