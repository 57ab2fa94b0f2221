using System;
using ProtoBuf;
using Pelbenix.Time;

namespace Pelbenix.Bms.Domain
{
    /// <summary>
    /// 배터리 셀의 저항 정보.
    /// </summary>
    [ProtoContract]
    public class Resistance
    {
        private double _value;

        /// <summary>
        /// 저항.
        /// </summary>
        [ProtoMember(1)]
        public double Value
        {
            get => _value;
            // Rounds to 3 decimals on assignment, so Siemens is computed from the rounded value.
            set => _value = Math.Round(value, 3); // 소수 3째 자리에서 반올림
        }

        /// <summary>
        /// 검사 결과 문제가 있다면, 높음.
        /// </summary>
        [ProtoMember(2)]
        public State State { get; set; }

        /// <summary>
        /// 수집 시간.
        /// </summary>
        [ProtoMember(3)]
        public long Timestamp { get; set; }

        /// <summary>
        /// 컨덕턴스. 0~100 내부만 계산.
        /// </summary>
        public double Siemens
        {
            get
            {
                // Zero or negative resistance gives the fixed value 1000. This keeps the division
                // below from running with a zero divisor.
                if (_value <= 0) return 1000;
                // 100 or more gives 0. Otherwise the result is 1000 / value rounded to a whole
                // number, e.g. 2.5 gives 400 and 3 gives 333.
                if (_value >= 100) return 0;
                return Math.Round(1000 / _value);
            }
        }

        /// <summary>
        /// 수집 시간.
        /// </summary>
        public DateTime Time
        {
            // Time and Timestamp share one store. Setting either one changes the other.
            get => TimeConvert.TimeFromUnixTimestamp(Timestamp);
            set => Timestamp = TimeConvert.UnixTimestampFromDateTime(value);
        }

        public override string ToString()
        {
            return string.Format("Resist {0}om, {1} - {2}", Value, State, Time);
        }
    }
}
