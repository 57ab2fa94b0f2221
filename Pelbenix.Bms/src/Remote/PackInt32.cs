/*
 * Wraps a single int as protobuf field 1 so it can be sent as a pack; Create fills that field.
 */
using ProtoBuf;

namespace Pelbenix.Bms.Remote
{
    /// <summary>
    /// Int32형을 전달하기 위한 구조체.
    /// </summary>
    [ProtoContract]
    public struct PackInt32
    {
        [ProtoMember(1)]
        public int Value;

        public static PackInt32 Create(int value)
        {
            return new PackInt32 { Value = value };
        }
    }
}
