/*
 * Wraps a single string as protobuf field 1 so it can be sent as a pack; Create fills that field.
 */
using ProtoBuf;

namespace Pelbenix.Bms.Remote
{
    /// <summary>
    /// string형을 전달하기 위한 구조체.
    /// </summary>
    [ProtoContract]
    public struct PackString
    {
        [ProtoMember(1)]
        public string Value;

        public static PackString Create(string value)
        {
            return new PackString { Value = value };
        }
    }
}
