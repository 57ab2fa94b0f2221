/*
 * Plain protobuf-net contract with an int Id and three string fields, Name, Authorization and
 * Description, and no logic.
 */
using ProtoBuf;

namespace Pelbenix.Bms.Domain
{
    [ProtoContract]
    public class UserGroup
    {
        [ProtoMember( 1 )]
        public int Id { get; set; }

        [ProtoMember( 2 )]
        public string Name { get; set; }

        [ProtoMember( 3 )]
        public string Authorization { get; set; }

        [ProtoMember( 4 )]
        public string Description { get; set; }
    }
}
