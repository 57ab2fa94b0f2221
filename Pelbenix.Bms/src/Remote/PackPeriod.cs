/*
 * Carries a begin and an end time as protobuf fields 1 and 2. Create sets both fields, and
 * ToString formats them as Begin[...] ~ End[...].
 */
using System;
using ProtoBuf;

namespace Pelbenix.Bms.Remote
{
    /// <summary>
    /// 기간을 전달하기 위한 pack구조체
    /// </summary>
    [ProtoContract]
    public struct PackPeriod
    {
        [ProtoMember(1)]
        public DateTime BeginTime;
        [ProtoMember(2)]
        public DateTime EndTime;

        public override string ToString()
        {
            return string.Format("Begin[{0}] ~ End[{1}]", BeginTime, EndTime);
        }

        public static PackPeriod Create(DateTime begin, DateTime end)
        {
            return new PackPeriod {BeginTime = begin, EndTime = end};
        }
    }
}
