/*
 * Protobuf record that enables or disables one external alarm group for a bank; DryIo.SetEnable
 * reads Enable for each DeviceType.
 */
using System;

namespace Pelbenix.Bms.Domain
{
    [ProtoBuf.ProtoContract()]
    public class ExternalSetting
    {
        /// <summary>
        /// Four coarse groups numbered from 0, unlike the eight DryIo.DryDevice values numbered
        /// from 1.
        /// </summary>
        public enum ExternalAlarmType
        { 
            Electrolyte,
            GroundFault,
            HydrogenGas,
            Charger
        }

        [ProtoBuf.ProtoMember(1)]
        public Guid BankId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public ExternalAlarmType DeviceType { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public bool Enable { get; set; }
    }
}
