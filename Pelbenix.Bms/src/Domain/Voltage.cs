using System;
using ProtoBuf;
using Pelbenix.Time;

namespace Pelbenix.Bms.Domain
{
    /// <summary>
    /// 배터리 셀의 전압 정보.
    /// </summary>
    [ProtoContract]
    public class Voltage
    {
        private double _value;

        /// <summary>
        /// 전압.
        /// </summary>
        [ProtoMember(1)]
        public double Value
        {
            get => _value;
            // Rounds to 3 decimals on every assignment, including deserialization, e.g. 3.14159
            // becomes 3.142. Math.Round uses banker's rounding on exact midpoints.
            set => _value = Math.Round(value, 3); // 소수 3째 자리에서 반올림
        }

        /// <summary>
        /// 검사 결과 문제가 있다면, 높음 또는 낮음.
        /// High/Low State로만 수집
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
            return string.Format("Volt   {0}v, {1} - {2}", Value, State, Time);
        }
    }
}
