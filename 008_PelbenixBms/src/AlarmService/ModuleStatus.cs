using System;
using ProtoBuf;

namespace Pelbenix.Bms.AlarmService
{
    /// <summary>
    /// Online/offline state of one BQMS module of a bank; sent to remote clients in the module
    /// status reply.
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
