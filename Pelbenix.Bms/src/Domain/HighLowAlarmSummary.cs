/*
 * Counts high and low alarms at two levels, over and warning, for one measured quantity, along
 * with the time they were last touched. Every write goes through Interlocked so counters can be
 * changed from several threads; reads take the fields directly. State and TotalCount are derived
 * from the four counters on each read. The increase and decrease methods change a counter by one
 * without clamping.
 */
using ProtoBuf;
using System;
using System.Text;
using System.Threading;

namespace Pelbenix.Bms.Domain
{
    [ProtoContract]
    public class HighLowAlarmSummary
    {
        /// <summary>
        /// Backing counters. They can go negative if decreases outnumber increases, since nothing
        /// clamps them.
        /// </summary>
        private int _numOfHighOver;
        private int _numOfHighWarning;
        private int _numOfLowOver;
        private int _numOfLowWarning;
        private long _timestamp;

        [ProtoMember( 1 )]
        public int NumOfHighOver
        {
            get
            {
                return _numOfHighOver;
            }

            set
            {
                Interlocked.Exchange( ref _numOfHighOver, value );
            }
        }

        [ProtoMember( 2 )]
        public int NumOfHighWarning
        {
            get
            {
                return _numOfHighWarning;
            }

            set
            {
                Interlocked.Exchange( ref _numOfHighWarning, value );
            }
        }

        [ProtoMember( 3 )]
        public int NumOfLowOver
        {
            get
            {
                return _numOfLowOver;
            }

            set
            {
                Interlocked.Exchange( ref _numOfLowOver, value );
            }
        }

        [ProtoMember( 4 )]
        public int NumOfLowWarning
        {
            get
            {
                return _numOfLowWarning;
            }

            set
            {
                Interlocked.Exchange( ref _numOfLowWarning, value );
            }
        }

        /// <summary>
        /// Raw DateTime ticks; Time and TimeToNow write the same field.
        /// </summary>
        [ProtoMember( 5 )]
        public long Timestamp
        {
            get
            {
                return _timestamp;
            }

            set
            {
                Interlocked.Exchange( ref _timestamp, value );
            }
        }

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
                // Any over count above zero means FAIL regardless of warnings; warnings give
                // WARNING only when there are no overs. E.g. HighWarning 2 with LowOver 1 is FAIL,
                // while HighWarning 2 alone is WARNING. Zero and negative counts both count as
                // none.
                if( _numOfHighOver <= 0 && _numOfLowOver <= 0 ) {
                    if( _numOfHighWarning <= 0 && _numOfLowWarning <= 0 ) {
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
                // Plain sum, so a negative counter lowers it. E.g. counts 1, 2, 0 and -1 give 2,
                // while State still reads FAIL from the high over of 1.
                return NumOfHighOver + NumOfHighWarning + NumOfLowOver + NumOfLowWarning;
            }
        }

        /// <summary>
        /// Interlocked.Increment wraps from int.MaxValue to int.MinValue rather than throwing.
        /// </summary>
        public void IncreaseHighOver() => Interlocked.Increment( ref _numOfHighOver );
        public void DecreaseHighOver() => Interlocked.Decrement( ref _numOfHighOver );

        public void IncreaseHighWarning() => Interlocked.Increment( ref _numOfHighWarning );
        public void DecreaseHighWarning() => Interlocked.Decrement( ref _numOfHighWarning );

        public void IncreaseLowOver() => Interlocked.Increment( ref _numOfLowOver );
        public void DecreaseLowOver() => Interlocked.Decrement( ref _numOfLowOver );

        public void IncreaseLowWarning() => Interlocked.Increment( ref _numOfLowWarning );
        public void DecreaseLowWarning() => Interlocked.Decrement( ref _numOfLowWarning );

        /// <summary>
        /// Uses local time, matching DeviceInfo.UpdateTime.
        /// </summary>
        public void TimeToNow() => Interlocked.Exchange( ref _timestamp, DateTime.Now.Ticks );

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Time is rendered through DateTime, so a summary with no timestamp set shows
            // DateTime.MinValue.
            stringBuilder
                .AppendFormat( "high over : {0}", NumOfHighOver ).AppendLine()
                .AppendFormat( "high warn : {0}", NumOfHighWarning ).AppendLine()
                .AppendFormat( "low  over : {0}", NumOfLowOver ).AppendLine()
                .AppendFormat( "low  warn : {0}", NumOfLowWarning ).AppendLine()
                .AppendFormat( "Time : {0}", Time ).AppendLine();

            return stringBuilder.ToString();
        }
    }
}
