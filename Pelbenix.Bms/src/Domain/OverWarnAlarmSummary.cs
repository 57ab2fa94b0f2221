/*
 * Single-sided alarm counter with over and warning counts and a tick timestamp, written through
 * Interlocked like the high/low summary. State and TotalCount are computed from the two counters
 * on each read.
 */
using ProtoBuf;
using System;
using System.Threading;

namespace Pelbenix.Bms.Domain
{
    [ProtoContract]
    public class OverWarnAlarmSummary
    {
        /// <summary>
        /// Not clamped: a decrease below zero leaves a negative count.
        /// </summary>
        private int _numOfOver;
        private int _numOfWarn;
        private long _timestamp;

        [ProtoMember( 1 )]
        public int NumOfOver
        {
            get
            {
                return _numOfOver;
            }

            set
            {
                Interlocked.Exchange( ref _numOfOver, value );
            }
        }

        [ProtoMember( 2 )]
        public int NumOfWarn
        {
            get
            {
                return _numOfWarn;
            }

            set
            {
                Interlocked.Exchange( ref _numOfWarn ,value );
            }
        }

        [ProtoMember( 3 )]
        public long Timestamp
        {
            get
            {
                return _timestamp;
            }

            set
            {
                Interlocked.Exchange( ref _timestamp ,value );
            }
        }

        /// <summary>
        /// Reads and writes the ticks in Timestamp, so 0 shows as DateTime.MinValue.
        /// </summary>
        public DateTime Time
        {
            get
            {
                return new DateTime( _timestamp );
            }

            set
            {
                Interlocked.Exchange( ref _timestamp, value.Ticks );
            }
        }

        public State State
        {
            get
            {
                // Over beats warning. NumOfOver above zero gives FAIL; otherwise NumOfWarn above
                // zero gives WARNING, else NORMAL. E.g. over 0 with warn 3 is WARNING.
                if( _numOfOver <= 0 ) {
                    if( _numOfWarn <= 0 ) {
                        return State.NORMAL;
                    }
                    return State.WARNING;
                }

                return State.FAIL;
            }
        }

        public int TotalCount
        {
            get
            {
                // Sum of both counters, negatives included; e.g. over 2 with warn -1 gives 1.
                return NumOfOver + NumOfWarn;
            }
        }

        public void IncreaseOver() => Interlocked.Increment( ref _numOfOver );
        public void DecreaseOver() => Interlocked.Decrement( ref _numOfOver );
        public void IncreaseWarning() => Interlocked.Increment( ref _numOfWarn );
        public void DecreaseWarning() => Interlocked.Decrement( ref _numOfWarn );
        /// <summary>
        /// Stamps the current local time as ticks.
        /// </summary>
        public void TimeToNow() => Interlocked.Exchange( ref _timestamp, DateTime.Now.Ticks );
    }
}
