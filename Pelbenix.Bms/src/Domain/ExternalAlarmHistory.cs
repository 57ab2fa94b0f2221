/*
 * Protobuf date range, SDate to EDate, for one bank; one DryPack overload sends it as payload.
 */
using System;

namespace Pelbenix.Bms.Domain
{
    [ProtoBuf.ProtoContract()]
    public class ExternalAlarmHistory
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid BankId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public DateTime SDate { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public DateTime EDate { get; set; }
    }
}
