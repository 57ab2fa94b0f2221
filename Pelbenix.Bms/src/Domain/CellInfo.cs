/*
 * Protobuf record that attaches a free-text Memo to one cell, identified by BankId and CellNumber;
 * the nullable Id may stay unset.
 */
using System;

namespace Pelbenix.Bms.Domain
{
    [ProtoBuf.ProtoContract()]
    public class CellInfo
    {

        [ProtoBuf.ProtoMember(1)]
        public long? Id { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public Guid BankId { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public int CellNumber { get; set; }
        [ProtoBuf.ProtoMember(4)]
        public string Memo { get; set; }

    }
}
