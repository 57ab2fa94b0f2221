using ProtoBuf;
using System;
using System.Text;
using Pelbenix.Time;

namespace Pelbenix.Bms.Domain
{
    /// <summary>
    /// 셀 정보 로그.
    /// </summary>
    [ProtoContract]
    public class LogCell
    {
        /// <summary>
        /// Cell number within the battery. The setter does not check the range given in the
        /// trailing comment.
        /// </summary>
        [ProtoMember(1)]
        public int CellNo { get; set; } // 1~32

        #region 전압
        private Voltage _volt;

        [ProtoMember(2)]
        public Voltage Voltage
        {
            // Lazily creates an empty reading, so this getter never returns null. State and
            // ToString depend on that when a record arrives without this member.
            get => _volt ?? (_volt = new Voltage());
            set => _volt = value;
        }
        #endregion

        #region 저항
        private Resistance _resistance;

        [ProtoMember(3)]
        public Resistance Resistance
        {
            // Never returns null, for the same reason as Voltage: State reads Resistance.State
            // without checking.
            get => _resistance ?? (_resistance = new Resistance());
            set => _resistance = value;
        }
        #endregion

        #region 온도
        private Temperature _temp;

        [ProtoMember(4)]
        public Temperature Temperature
        {
            // Never returns null, for the same reason as Voltage: State reads Temperature.State
            // without checking.
            get => _temp ?? (_temp = new Temperature());
            set => _temp = value;
        }
        #endregion

        /// <summary>
        /// 전압, 저항, 온도 중 가장 고위험 상태.
        /// </summary>
        public State State
        {
            get
            {
                // The enum values are compared as bytes. The highest raw value wins, so the enum
                // numbering sets which state counts as worst.
                var v_state = (byte)Voltage.State;
                var r_state = (byte)Resistance.State;
                var t_state = (byte)Temperature.State;
                var max_state = Math.Max((byte)Temperature.State, Math.Max(v_state, Math.Max(r_state, t_state)));
                // Any value above 10 is FAIL, exactly 0 is NORMAL, and anything from 1 to 10 is
                // WARNING.
                if (max_state > 10) return State.FAIL;
                if (max_state == 0) return State.NORMAL;
                return State.WARNING;
            }
        }

        /// <summary>
        /// KeyTime과 연계되는 Unix Timestamp. KeyTime의 밀리초는 모두 0.
        /// </summary>
        [ProtoMember(5)]
        public long KeyTimestamp { get; set; }

        /// <summary>
        /// 원본 활용 시간.
        /// </summary>
        [ProtoMember(6)]
        public long UpdateTimestamp { get; set; }

        /// <summary>
        /// 이 로그를 수신한 로그의 ID.
        /// </summary>
        [ProtoMember(7)]
        public Guid LogId { get; set; }

        /// <summary>
        /// 식별/DB 저장용 시간으로, 수집 시간이 초 단위로 절단된 값.
        /// Cell이 아닌 Battery에서 계산해야 함.
        /// </summary>
        public DateTime KeyTime
        {
            // Stored as a Unix timestamp so that protobuf carries a long instead of a DateTime.
            get => TimeConvert.TimeFromUnixTimestamp(KeyTimestamp);
            set => KeyTimestamp = TimeConvert.UnixTimestampFromDateTime(value);
        }

        /// <summary>
        /// 원본 내용 활용 시간. 서버에서 로그를 수집하여 파싱하는 시간. 배터리->모듈->Rack->Pm->서버 순으로 누적된다.
        /// </summary>
        public DateTime UpdateTime
        {
            get => TimeConvert.TimeFromUnixTimestamp(UpdateTimestamp);
            set => UpdateTimestamp = TimeConvert.UnixTimestampFromDateTime(value);
        }

        /// <summary>
        /// Multi-line text for logs. The Voltage, Resistance and Temperature lines come from their
        /// own ToString.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("no : {0}, {1}", CellNo, State).AppendLine()
                .AppendFormat("{0}", Voltage).AppendLine()
                .AppendFormat("{0}", Resistance).AppendLine()
                .AppendFormat("{0}", Temperature).AppendLine()
                .AppendFormat("Key  time : {0}", KeyTime).AppendLine()
                .AppendFormat("Updt time : {0}", UpdateTime).AppendLine();
            return sb.ToString();
        }
    }
}
