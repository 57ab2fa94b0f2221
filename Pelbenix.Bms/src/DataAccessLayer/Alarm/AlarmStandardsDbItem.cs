/*
 * Flat record that stores one bank's alarm standard under a code, using four generic limit columns
 * for whichever limits the standard type has. Each Parse overload packs one standard kind into
 * HighOver, HighWarn, LowWarn and LowOver, and the matching To method reads them back. A row must
 * be read with the method that matches the kind it was written from, because the columns mean
 * different things for each kind.
 */
using System;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Bms.DataAccessLayer.Alarm {
    public class AlarmStandardsDbItem {
        public Guid BankId { get; set; }
        public AlarmStandardCode Code { get; set; }
        public bool IsEnable { get; set; }

        // 高过压 高过放 过流
        public double HighOver { get; set; }
        // 高预警 高预放 限流
        public double HighWarn { get; set; }
        // 低预警 低预放
        public double LowWarn { get; set; }
        // 低过压 低过放
        public double LowOver { get; set; }
        // 更新时间
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// High/low standards map one to one: each of the four limits goes into the column of the
        /// same name.
        /// </summary>
        public static AlarmStandardsDbItem Parse(Guid bankId, AlarmStandardCode code, HighLowAlarmStandard value) {
            return new AlarmStandardsDbItem {
                BankId = bankId,
                Code = code,
                IsEnable = value.IsEnable,
                HighOver = value.HighOverLimit,
                HighWarn = value.HighWarningLimit,
                LowWarn = value.LowWarningLimit,
                LowOver = value.LowOverLimit,
                UpdateTime = value.Time
            };
        }

        public HighLowAlarmStandard ToHighLow() {
            return new HighLowAlarmStandard {
                IsEnable = this.IsEnable,
                HighOverLimit = HighOver,
                HighWarningLimit = HighWarn,
                LowWarningLimit = LowWarn,
                LowOverLimit = LowOver,
                Time = UpdateTime
            };
        }

        /// <summary>
        /// Resistance standards put the fail limit in HighOver, the warning limit in HighWarn and
        /// the reference in LowOver. LowWarn is always written as 0.
        /// </summary>
        public static AlarmStandardsDbItem Parse(Guid bankId, AlarmStandardCode code, ResistanceAlarmStandard value) {
            return new AlarmStandardsDbItem {
                BankId = bankId,
                Code = code,
                IsEnable = value.IsEnable,
                HighOver = value.OhmFailLimit,
                HighWarn = value.OhmWarnLimit,
                LowWarn = 0,
                LowOver = value.ResistRef,
                UpdateTime = value.Time
            };
        }

        /// <summary>
        /// The ohm limits are cast back to int, which truncates toward zero; a stored 12.9 comes
        /// back as 12.
        /// </summary>
        public ResistanceAlarmStandard ToResist() {
            return new ResistanceAlarmStandard {
                IsEnable = this.IsEnable,
                OhmFailLimit = (int)HighOver,
                OhmWarnLimit = (int)HighWarn,
                ResistRef = LowOver,
                Time = UpdateTime
            };
        }

        /// <summary>
        /// Detect is stored in HighOver and Release in LowOver. Both warning columns are written as
        /// 0.
        /// </summary>
        public static AlarmStandardsDbItem Parse(Guid bankId, AlarmStandardCode code, DetectStandard value) {
            return new AlarmStandardsDbItem {
                BankId = bankId,
                Code = code,
                IsEnable = value.IsEnable,
                HighOver = value.Detect,
                HighWarn = 0,
                LowWarn = 0,
                LowOver = value.Release,
                UpdateTime = value.Time,
            };
        }

        public DetectStandard ToDetect() {
            return new DetectStandard {
                IsEnable = IsEnable,
                Detect = HighOver,
                Release = LowOver,
                Time = UpdateTime
            };
        }

        /// <summary>
        /// The column names do not match this kind: the reference goes in HighOver, the warning
        /// percentage in LowWarn and the fail percentage in LowOver, while HighWarn is 0.
        /// </summary>
        public static AlarmStandardsDbItem Parse(Guid bankId, AlarmStandardCode code, SiemensAlarmStandard value) {
            return new AlarmStandardsDbItem {
                BankId = bankId,
                Code = code,
                IsEnable = value.IsEnable,
                HighOver = value.SiemensRef,
                HighWarn = 0,
                LowWarn = value.WarnPer,
                LowOver = value.FailPer,
                UpdateTime = value.Time
            };
        }

        /// <summary>
        /// The percentages are truncated to int on the way back, so a stored 7.8 reads as 7.
        /// </summary>
        public SiemensAlarmStandard ToSiemens() {
            return new SiemensAlarmStandard {
                IsEnable = IsEnable,
                FailPer = (int)LowOver,
                WarnPer = (int)LowWarn,
                SiemensRef = HighOver,
                Time = UpdateTime
            };
        }

        /// <summary>
        /// Only LowOver is filled, so the other three limit columns keep their default of 0.
        /// </summary>
        internal static AlarmStandardsDbItem Parse(Guid bankId, AlarmStandardCode code, LowAlarmStandard value) {
            return new AlarmStandardsDbItem {
                BankId = bankId,
                Code = code,
                IsEnable = value.IsEnable,
                LowOver = value.LowOverLimit,
                UpdateTime = value.Time
            };
        }

        /// <summary>
        /// Reads back only LowOver; the other limit columns are ignored.
        /// </summary>
        public LowAlarmStandard ToLow() {
            return new LowAlarmStandard {
                IsEnable = IsEnable,
                LowOverLimit = LowOver,
                Time = UpdateTime
            };
        }
    }
}
