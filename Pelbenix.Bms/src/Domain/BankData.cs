/*
 * Two protobuf records for time-keyed bank measurements. BankData ties total voltage, current,
 * ripple and ambient temperature to a bank id, with ripple voltage and current held as strings.
 * LogBankData holds the same three totals tied to a log id instead.
 */
using System;

using ProtoBuf;

namespace Pelbenix.Bms.Domain
{
    [ProtoContract]
    public class BankData
    {
        [ProtoMember(1)]
        public DateTime KeyTime { get; set; }

        [ProtoMember(2)]
        public double TotalVolt;

        [ProtoMember(3)]
        public double TotalCurrent;

        [ProtoMember(4)]
        public double AmbientTemp;

        [ProtoMember(5)]
        public Guid BankId { get; set; }

        [ProtoMember(6)]
        public double Ripple { get; set; }

        [ProtoMember(7)]
        public string RippleVoltage { get; set; }

        [ProtoMember(8)]
        public string RippleCurrent { get; set; }
    }

    [ProtoContract]
    public class LogBankData
    {
        /// <summary> LogBank의 KEY로 사용되는 평균 측정 시각 </summary>
        [ProtoMember(1)]
        public DateTime KeyTime { get; set; }

        [ProtoMember(2)]
        public double TotalVolt;

        [ProtoMember(3)]
        public double TotalCurrent;

        [ProtoMember(4)]
        public double AmbientTemp;

        [ProtoMember(5)]
        public Guid LogId { get; set; }
    }
}
