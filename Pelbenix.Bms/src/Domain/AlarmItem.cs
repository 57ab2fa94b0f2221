/*
 * Alarm record serialized with protobuf-net. Fields 1 to 14 carry identity, category codes, the
 * values that raised the alarm, its process state and an optional release time. The latest tag
 * lives only in memory, is created on first read, and supplies Timestamp and Time. MakeTime
 * converts MakeTimestamp through TimeConvert rather than raw ticks. ToString turns the byte codes
 * into enum names only for cell alarms.
 */
using ProtoBuf;
using System;
using System.Text;
using Pelbenix.Time;

namespace Pelbenix.Bms.Domain
{
    [ProtoContract]
    public class AlarmItem
    {
        [ProtoMember( 1 )]
        public Guid Id { get; set; }

        [ProtoMember( 2 )]
        public Guid TargetId { get; set; }

        [ProtoMember( 3 )]
        public int CellNo { get; set; }

        [ProtoMember( 4 )]
        public AlarmCategory AlarmCategory { get; set; }

        /// <summary>
        /// Raw byte code; ToString reads it as AlarmCellSubCategory only when AlarmCategory is
        /// Cell.
        /// </summary>
        [ProtoMember( 5 )]
        public byte SubCategory { get; set; }

        /// <summary>
        /// Raw byte code, read as HighLowState only for cell-voltage alarms.
        /// </summary>
        [ProtoMember( 6 )]
        public byte DescType { get; set; }

        [ProtoMember( 7 )]
        public int SerialNo { get; set; }

        [ProtoMember( 8 )]
        public long MakeTimestamp { get; set; }

        [ProtoMember( 9 )]
        public double RefValue { get; set; }

        [ProtoMember( 10 )]
        public double OutbreakLimit { get; set; }

        [ProtoMember( 11 )]
        public double OutbreakValue { get; set; }

        [ProtoMember( 12 )]
        public AlarmProcessState State { get; set; }

        [ProtoMember( 13 )]
        public String BankName { get; set; }

        //주의 : null일 수 있음.
        [ProtoMember( 14 )]
        public DateTime? ReleaseTime { get; set; } //알람 해제 시간


        /// <summary>
        /// Backing field for LastestTag. It has no ProtoMember, so the latest tag is not part of
        /// the serialized contract.
        /// </summary>
        private AlarmTag _lastestTag;
        public AlarmTag LastestTag
        {
            get
            {
                // Lazily creates an empty tag, so Timestamp and Time never hit a null tag. An item
                // whose tag was never set reports Timestamp 0 and Time DateTime.MinValue.
                return _lastestTag ?? ( _lastestTag = new AlarmTag() );
            }

            set
            {
                _lastestTag = value;
            }
        }

        public long Timestamp
        {
            get
            {
                return LastestTag.Timestamp;
            }
        }

        public DateTime MakeTime
        {
            get
            {
                return TimeConvert.TimeFromUnixTimestamp( MakeTimestamp );
            }

            set
            {
                MakeTimestamp = TimeConvert.UnixTimestampFromDateTime( value );
            }
        }

        public System.DateTime Time
        {
            get
            {
                return LastestTag.Time;
            }
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            string subDesc = "";
            string typeDesc = "";
            // Only Cell alarms fill Sub and Desc; other categories leave both blank. A byte with
            // no matching enum member prints as its number.
            if( AlarmCategory == AlarmCategory.Cell ) {
                var cellSub = (AlarmCellSubCategory)SubCategory;
                subDesc = cellSub.ToString();

                if( cellSub == AlarmCellSubCategory.CellVolt ) {
                    typeDesc = ((HighLowState)DescType).ToString();
                }
            }

            stringBuilder
                .AppendFormat( "Id     : {0}", Id ).AppendLine()
                .AppendFormat( "Target : {0}", TargetId ).AppendLine()
                .AppendFormat( "CellNo : {0}", CellNo ).AppendLine()
                .AppendFormat( "Cate   : {0}", AlarmCategory ).AppendLine()
                .AppendFormat( "Sub    : {0}", subDesc ).AppendLine()
                .AppendFormat( "Desc   : {0}", typeDesc ).AppendLine()
                .AppendFormat( "Sn     : {0}", SerialNo ).AppendLine()
                .AppendFormat( "Make   : {0}", MakeTime ).AppendLine()
                .AppendFormat( "Last T : \n{0}", LastestTag );

            return stringBuilder.ToString();
        }
    }
}
