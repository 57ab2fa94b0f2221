/*
 * Protobuf record pairing a start time and an end time with the current and voltage read at each,
 * tied to a bank by BankId and identified by its own Guid Id.
 */
using System;

namespace Pelbenix.Bms.Domain
{
    [ProtoBuf.ProtoContract()]
    public class DischargeInfo
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid Id { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public Guid BankId { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public DateTime StartTime { get; set; }
        [ProtoBuf.ProtoMember(4)]
        public DateTime EndTime { get; set; }
        [ProtoBuf.ProtoMember(5)]
        public double StartCurrent { get; set; }
        [ProtoBuf.ProtoMember(6)]
        public double StartVoltage { get; set; }
        [ProtoBuf.ProtoMember(7)]
        public double EndCurrent { get; set; }
        [ProtoBuf.ProtoMember(8)]
        public double EndVoltage { get; set; }
   
    }
}
