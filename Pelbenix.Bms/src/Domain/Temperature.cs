using System;
using ProtoBuf;
using Pelbenix.Time;

namespace Pelbenix.Bms.Domain
{
    /// <summary>
    /// 배터리 셀의 온도 정보.
    /// </summary>
    [ProtoContract()]
    public class Temperature
    {
        private double _value;

        /// <summary>
        /// 온도.
        /// </summary>
        [ProtoMember(1)]
        public double Value
        {
            get => _value;
            // Keeps one decimal place, e.g. 25.46 becomes 25.5. Banker's rounding applies on exact
            // midpoints.
            set => _value = Math.Round(value, 1); // 소수 1째 자리에서 반올림
        }

        /// <summary>
        /// 검사 결과 문제가 있다면, 높음 또는 낮음.
        /// </summary>
        [ProtoMember(2)]
        public HighLowState State { get; set; }

        /// <summary>
        /// 수집 시간.
        /// </summary>
        [ProtoMember(3)]
        public long Timestamp { get; set; }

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
            return string.Format("Temp   {0}c, {1} - {2}", Value, State, Time);
        }
    }
}
