using System;
using ProtoBuf;

namespace Pelbenix.Bms.AlarmService
{
    /// <summary>
    /// Online state of one BQMS cell module of a bank, as the BQMS proxy's module watch finds it.
    /// Sent to remote clients in a list, so it is a protobuf contract.
    /// </summary>
    [ProtoContract]
    public class ModuleStatus
    {
        [ProtoMember(1)]
        public Guid BankId { get; set; }

        [ProtoMember(2)]
        public int ModuleNumber { get; set; }

        [ProtoMember(3)]
        public bool IsOffline { get; set; }
    }
}
