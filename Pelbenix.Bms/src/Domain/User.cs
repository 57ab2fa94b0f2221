/*
 * Protobuf record of a user account in fields 1 to 9: a numeric Id, the IdName and Name strings, a
 * Password, group membership by GroupId and GroupName, Phone and EMail contacts, and an
 * Authorization string.
 */
namespace Pelbenix.Bms.Domain
{
    [ProtoBuf.ProtoContract]
    public class User
    {
        [ProtoBuf.ProtoMember(1)]
        public int Id { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public string IdName { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public string Name { get; set; }
        [ProtoBuf.ProtoMember(4)]
        public string Password { get; set; }
        [ProtoBuf.ProtoMember(5)]
        public int GroupId { get; set; }
        [ProtoBuf.ProtoMember(6)]
        public string Phone { get; set; }
        [ProtoBuf.ProtoMember(7)]
        public string EMail { get; set; }
        [ProtoBuf.ProtoMember(8)]
        public string GroupName { get; set; }
        [ProtoBuf.ProtoMember(9)]
        public string Authorization { get; set; }
    }
}
