/*
 * Represents one battery cell with its voltage, resistance and temperature readings, and derives
 * an overall alarm state from them. The three reading objects are created lazily, so State and
 * ToString always work on non-null readings. The key and update times are stored as longs and
 * converted through TimeConvert.
 */
using System;
using System.Linq;
using System.Text;
using ProtoBuf;
using Pelbenix.Time;

namespace Pelbenix.Bms.Domain
{
    [ProtoContract]
    public class Cell
    {
        [ProtoMember(1)]
        public int CellNo { get; set; }

        Voltage _volt;
        [ProtoMember(2)]
        public Voltage Voltage { get { return _volt ?? (_volt = new Voltage()); } set { _volt = value; } }

        Resistance _resistance;
        [ProtoMember(3)]
        public Resistance Resistance { get { return _resistance ?? (_resistance = new Resistance()); } set { _resistance = value; } }

        Temperature _temp;
        [ProtoMember(4)]
        public Temperature Temperature { get { return _temp ?? (_temp = new Temperature()); } set { _temp = value; } }

        public State State
        {
            get
            {
                var v = (byte)Voltage.State;
                var r = (byte)Resistance.State;
                var t = (byte)Temperature.State;

                // The highest of the readings' state bytes decides the result. With voltage at 12
                // and the others at 0, the maximum is 12, which is above 10 and gives FAIL. A
                // maximum from 1 to 10 gives WARNING, and 0 gives NORMAL.
                var s = Math.Max((byte)Temperature.State, Math.Max( v, Math.Max(r, t)));

                return s > 10 ? State.FAIL : 
                       s > 0  ? State.WARNING : State.NORMAL;
            }
        }

        [ProtoMember(5)]
        public long KeyTimestamp { get; set; }

        [ProtoMember(6)]
        public long UpdateTimestamp { get; set; }

        [ProtoMember(7)]
        public Guid BankId { get; set; }

        /// <summary> 모듈번호(1:A, 2:B) </summary>
        [ProtoMember(8)]
        public int ModuleNo { get; set; }

        /// <summary> Memo </summary>
        [ProtoMember(9)]
        public string Memo { get; set; }


        public DateTime KeyTime { get => TimeConvert.TimeFromUnixTimestamp(KeyTimestamp); set => KeyTimestamp = TimeConvert.UnixTimestampFromDateTime(value); }
        public DateTime UpdateTime { get => TimeConvert.TimeFromUnixTimestamp(UpdateTimestamp); set => UpdateTimestamp = TimeConvert.UnixTimestampFromDateTime(value); }

        /// <summary>
        /// True when the last update lies more than 48 hours before DateTime.Now. An update 50
        /// hours ago reads true, and one 47 hours ago reads false.
        /// </summary>
        public bool AlarmUpdateTime => (DateTime.Now - UpdateTime).TotalHours > 48;


        public override string ToString()
        {
            var builder = new StringBuilder();

            builder
                .AppendFormat("no : {0}, {1}", CellNo, State)
                .AppendLine()
                .AppendFormat("{0}", Voltage)
                .AppendLine()
                .AppendFormat("{0}", Resistance)
                .AppendLine()
                .AppendFormat("{0}", Temperature)
                .AppendLine()
                .AppendFormat("Key  time : {0}", KeyTime)
                .AppendLine()
                .AppendFormat("Updt time : {0}", UpdateTime)
                .AppendLine()
                ;
            return builder.ToString();
        }

    }
}
