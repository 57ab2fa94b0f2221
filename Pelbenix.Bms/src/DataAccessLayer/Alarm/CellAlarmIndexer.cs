/*
 * Lookup of pending cell alarms by cell number, with separate voltage, temperature and resistance
 * lists. Each getter creates an empty AlarmItems the first time a cell number is requested and
 * returns that same list afterwards, so callers never receive null.
 */
using System.Collections.Concurrent;

namespace Pelbenix.Bms.DataAccessLayer.Alarm {
    internal class CellAlarmIndexer {
        /// <summary>
        /// Any int is accepted as a cell number. If two threads request the same new cell at once,
        /// the factory may run twice, but both callers receive the single stored list.
        /// </summary>
        public AlarmItems GetVoltAlarms(int cellNo) {
            return _voltAlarmsByCellNo.GetOrAdd(cellNo, i => new AlarmItems());
        }

        public AlarmItems GetTempAlarms(int cellNo) {
            return _tempAlarmsByCellNo.GetOrAdd(cellNo, i => new AlarmItems());
        }

        public AlarmItems GetResistAlarms(int cellNo) {
            return _resistAlarmsByCellNo.GetOrAdd(cellNo, i => new AlarmItems());
        }

        private readonly ConcurrentDictionary<int, AlarmItems> _voltAlarmsByCellNo = new ConcurrentDictionary<int, AlarmItems>();
        private readonly ConcurrentDictionary<int, AlarmItems> _tempAlarmsByCellNo = new ConcurrentDictionary<int, AlarmItems>();
        private readonly ConcurrentDictionary<int, AlarmItems> _resistAlarmsByCellNo = new ConcurrentDictionary<int, AlarmItems>();
    }
}
