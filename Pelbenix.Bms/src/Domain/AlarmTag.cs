/*
 * Protobuf-net record tied to an alarm by AlarmId. It holds a process state, reference, limit and
 * measured values, author and memo. Time maps Timestamp as DateTime ticks. IsEmpty marks a tag
 * that was never given an Id, such as the placeholder an alarm item creates on first read.
 */
using ProtoBuf;
using System;
using System.Text;
using Pelbenix.Time;

namespace Pelbenix.Bms.Domain
{
    [ProtoContract]
    public class AlarmTag
    {
        [ProtoMember( 1 )]
        public Guid Id { get; set; }

        [ProtoMember( 2 )]
        public Guid AlarmId { get; set; }

        [ProtoMember( 3 )]
        public AlarmProcessState State { get; set; }

        [ProtoMember( 4 )]
        public long Timestamp { get; set; }

        [ProtoMember( 5 )]
        public double RefValue { get; set; }

        [ProtoMember( 6 )]
        public double LimitValue { get; set; }

        [ProtoMember( 7 )]
        public double Value { get; set; }

        [ProtoMember( 8 )]
        public string Author { get; set; }

        [ProtoMember( 9 )]
        public string Memo { get; set; }

        public DateTime Time
        {
            set
            {
                // Stores raw ticks, so Timestamp 0 reads back as DateTime.MinValue.
                Timestamp = value.Ticks;
            }

            get
            {
                return new DateTime( Timestamp );
            }
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Leaves out RefValue, Author and Memo.
            stringBuilder
                .AppendFormat( "Id     : {0}", Id ).AppendLine()
                .AppendFormat( "Alarm  : {0}", AlarmId ).AppendLine()
                .AppendFormat( "State  : {0}", State ).AppendLine()
                .AppendFormat( "Limit  : {0}", LimitValue ).AppendLine()
                .AppendFormat( "Value  : {0}", Value ).AppendLine()
                .AppendFormat( "Time   : {0}", Time );

            return stringBuilder.ToString();
        }

        public bool IsEmpty
        {
            get
            {
                // True only for Guid.Empty; no other field is checked.
                return Id == Guid.Empty;
            }
        }
    }
}
