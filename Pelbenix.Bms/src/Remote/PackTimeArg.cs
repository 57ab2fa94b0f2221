/*
 * Carries one date-time as protobuf field 1. Create wraps a given time, and ToString prints it as
 * Time[...].
 */
using System;
using ProtoBuf;

namespace Pelbenix.Bms.Remote
{
    /// <summary>
    /// 하나의 날짜만을 표시하기 위한 pack 입니다.
    /// </summary>
    [ProtoContract]
    public struct PackTimeArg
    {
        [ProtoMember(1)]
        public DateTime Time;

        public override string ToString()
        {
            return string.Format("Time[{0}]", Time);
        }   

        public static PackTimeArg Create(DateTime time)
        {
            return new PackTimeArg {Time = time};
        }
    }
}
