/*
 * Gathers per-cell readings into a summary: Reset sets starting values, AddValue tracks the
 * highest and lowest reading with their cell numbers plus a running sum and count, and CalcAverage
 * then sets Average from them. Reset must come first, since a default struct starts High and Low
 * at 0. Only the ProtoMember fields are serialized; the sum and count are not.
 */
using System;
using ProtoBuf;
using Pelbenix.Time;

namespace Pelbenix.Bms.Domain
{
    /// <summary>
    /// 統計情報
    /// </summary>
    [ProtoContract]
    public struct Statistic : IEquatable<Statistic>
    {
        /// <summary>
        /// Backing field for StatisticType; it is serialized but left out of equality.
        /// </summary>
        private StatisticType _statisticType;
        /// <summary>
        /// 統計種別
        /// </summary>
        [ProtoMember(1)]
        public StatisticType StatisticType { get => _statisticType; set => _statisticType = value; }
        /// <summary>
        /// 最大値のセル番
        /// </summary>
        [ProtoMember(2)]
        public int HighNo;
        /// <summary>
        /// 最小値のセル番
        /// </summary>
        [ProtoMember(3)]
        public int LowNo;
        /// <summary>
        /// 最大値
        /// </summary>
        [ProtoMember(4)]
        public double High;
        /// <summary>
        /// 最小値
        /// </summary>
        [ProtoMember(5)]
        public double Low;
        /// <summary>
        /// 平均値
        /// </summary>
        [ProtoMember(6)]
        public double Average;
        /// <summary>
        /// 統計時刻（UNIXタイムスタンプ）
        /// </summary>
        [ProtoMember(7)]
        public long Timestamp;

        /// <summary>
        /// 統計時刻
        /// </summary>
        public DateTime Time
        {
            get => TimeConvert.TimeFromUnixTimestamp(Timestamp);
            // Time has no storage of its own: reading or writing it converts to and from
            // Timestamp.
            set => Timestamp = TimeConvert.UnixTimestampFromDateTime(value);
        }

        /// <summary>
        /// Running count and sum, changed only by Reset and AddValue.
        /// </summary>
        private int _cnt;
        private double _sum;

        /// <summary>
        /// 統計情報を初期化する
        /// </summary>
        public void Reset()
        {
            HighNo = LowNo = 0;
            // Starting values chosen so the first reading between -999 and 999 replaces both
            // extremes. Average stays -999 if nothing is added.
            High = -999;
            Low = 999;
            Average = -999;
            Timestamp = 0;

            _sum = 0;
            _cnt = 0;
        }

        /// <summary>
        /// 統計情報に値を追加
        /// </summary>
        /// <param name="no">セル番</param>
        /// <param name="value">値</param>
        public void AddValue(int no, double value)
        {
            // Strict comparison keeps the first cell on ties: adding (3, 4.0) then (7, 4.0) leaves
            // HighNo at 3.
            if (High < value)
            {
                High = value;
                HighNo = no;
            }

            if (Low > value)
            {
                Low = value;
                LowNo = no;
            }

            ++_cnt;
            _sum += value;
        }

        /// <summary>
        /// 平均値を計算
        /// </summary>
        public void CalcAverage()
        {
            // With no values added, Average keeps its earlier value.
            if (_cnt > 0)
                Average = Math.Round(_sum / _cnt, 3);
        }

        /// <summary>
        /// 平均値を計算
        /// </summary>
        /// <param name="_cnt">総数</param>
        public void CalcAverage(int _cnt)
        {
            // The parameter hides the field, so the sum is divided by the caller's total: sum 10
            // with total 4 gives 2.5.
            if (_cnt > 0)
                Average = Math.Round(_sum / _cnt, 3);
        }

        public bool Equals(Statistic other)
        {
            // StatisticType, Timestamp, sum and count do not take part in equality.
            return HighNo == other.HighNo && LowNo == other.LowNo && High.Equals(other.High) && Low.Equals(other.Low) && Average.Equals(other.Average);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;

            return obj is Statistic statistic && Equals(statistic);
        }

        /// <summary>
        /// Hashes the same five fields Equals compares, so equal values share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = HighNo;
                hashCode = (hashCode * 397) ^ LowNo;
                hashCode = (hashCode * 397) ^ High.GetHashCode();
                hashCode = (hashCode * 397) ^ Low.GetHashCode();
                hashCode = (hashCode * 397) ^ Average.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(Statistic left, Statistic right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Statistic left, Statistic right)
        {
            return !left.Equals(right);
        }
    }
}
