/*
 * Connection settings for an alarm database, serialized with protobuf-net as fields 1 to 8: host
 * IP and integer Port, DBname, the Id, User and Password strings, and Code and Sender strings.
 */
namespace Pelbenix.Bms.Domain
{
    [ProtoBuf.ProtoContract()]
    public class AlarmDb
    {
        [ProtoBuf.ProtoMember(1)]
        public string Code { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public string IP { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public string Id { get; set; }
        [ProtoBuf.ProtoMember(4)]
        public string Password { get; set; }
        [ProtoBuf.ProtoMember(5)]
        public int Port { get; set; }
        [ProtoBuf.ProtoMember(6)]
        public string User { get; set; }
        [ProtoBuf.ProtoMember(7)]
        public string DBname { get; set; }

        [ProtoBuf.ProtoMember(8)]
        public string Sender { get; set; }

    }
}
