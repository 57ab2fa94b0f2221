/*
 * Protobuf record of one dry-contact device's alarm Status and Enable flag for a bank, keyed by a
 * long Id, with its time held as a string.
 */
using System;

namespace Pelbenix.Bms.Domain
{
    [ProtoBuf.ProtoContract()]
    public class ExternalAlarm
    {
        [ProtoBuf.ProtoMember(1)]
        public long Id { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public Guid BankId { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public DryIo.DryDevice DeviceType { get; set; }
        [ProtoBuf.ProtoMember(4)]
        public bool Status { get; set; }
        [ProtoBuf.ProtoMember(5)]
        public bool Enable { get; set; }

        [ProtoBuf.ProtoMember(6)]
        public string DateTime { get; set; }
    }
}
