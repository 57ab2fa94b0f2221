/*
 * Answers a request pack with a result state, the local time of the reply and the request's own
 * time, as protobuf fields 1 to 3.
 */
using System;
using ProtoBuf;

namespace Pelbenix.Bms.Remote
{
    [ProtoContract]
    public struct PackResponseAck
    {
        [ProtoMember(1)]
        public ResponseState State;
        [ProtoMember(2)]
        public DateTime Time;
        [ProtoMember(3)]
        public DateTime RequestTime;

        public override string ToString()
        {
            return string.Format("Response [{0}] Time[{1}] RequestTime[{2}] ",
                State,
                Time,
                RequestTime);
        }

        /// <summary>
        /// Time comes from DateTime.Now, which is local time. RequestTime is copied from
        /// requestPack.Time, tying the ack to that request.
        /// </summary>
        public static PackResponseAck Create(ProtoPack requestPack, ResponseState state)
        {
            return new PackResponseAck
            {
                State = state,
                Time = DateTime.Now,
                RequestTime = requestPack.Time
            };
        }
    }
}
