using System;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Bms.AlarmService
{
    /// <summary>
    /// Makes new alarm records and their clearing tags. Every new alarm gets a fresh id, a serial
    /// number counted per day, the Outbreak state and a first tag that records the outbreak.
    /// </summary>
    public class AlarmItemFactory
    {
        private readonly AlarmSerialMaker _serialMaker = new AlarmSerialMaker();

        /// <summary>
        /// DC voltage, DC current and ambient temperature alarms; DescType holds the state.
        /// </summary>
        public AlarmItem NewBankAlarmItem(Guid bankId, AlarmBankSubCategory sub, HighLowState state, double limit, double value)
        {
            return NewAlarmItem(bankId, 0, AlarmCategory.Bank, (byte)sub, (byte)state, 0, limit, value);
        }

        /// <summary>
        /// Discharge and equalizing-charge alarms, which have no high/low state.
        /// </summary>
        public AlarmItem NewBankAlarmItem(Guid bankId, AlarmBankSubCategory sub, double limit, double value)
        {
            return NewAlarmItem(bankId, 0, AlarmCategory.Bank, (byte)sub, 0, 0, limit, value);
        }

        /// <summary>
        /// Cell voltage and temperature alarms.
        /// </summary>
        public AlarmItem NewCellAlarmItem(Guid bankId, int cellNo, AlarmCellSubCategory sub, HighLowState state, double refValue, double limit, double value)
        {
            return NewAlarmItem(bankId, cellNo, AlarmCategory.Cell, (byte)sub, (byte)state, refValue, limit, value);
        }

        /// <summary>
        /// Cell resistance alarms, judged as warning or fail.
        /// </summary>
        public AlarmItem NewCellAlarmItem(Guid bankId, int cellNo, AlarmCellSubCategory sub, State state, double refValue, double limit, double value)
        {
            return NewAlarmItem(bankId, cellNo, AlarmCategory.Cell, (byte)sub, (byte)state, refValue, limit, value);
        }

        public AlarmTag NewClearAlarmTag(Guid alarmId, DateTime time, double refValue, double limit, double value)
        {
            return NewTag(alarmId, AlarmProcessState.Clear, time, refValue, limit, value);
        }

        private AlarmItem NewAlarmItem(Guid targetId, int cellNo, AlarmCategory category, byte sub, byte desc,
            double refValue, double limit, double value)
        {
            var now = DateTime.Now;
            var item = new AlarmItem
            {
                Id = Guid.NewGuid(),
                TargetId = targetId,
                CellNo = cellNo,
                AlarmCategory = category,
                SubCategory = sub,
                DescType = desc,
                SerialNo = _serialMaker.NewSerialNo(now),
                MakeTime = now,
                RefValue = refValue,
                OutbreakLimit = limit,
                OutbreakValue = value,
                State = AlarmProcessState.Outbreak
            };
            item.LastestTag = NewTag(item.Id, AlarmProcessState.Outbreak, now, refValue, limit, value);
            return item;
        }

        private static AlarmTag NewTag(Guid alarmId, AlarmProcessState state, DateTime time, double refValue, double limit, double value)
        {
            return new AlarmTag
            {
                Id = Guid.NewGuid(),
                AlarmId = alarmId,
                State = state,
                Time = time,
                RefValue = refValue,
                LimitValue = limit,
                Value = value
            };
        }
    }
}
