/*
 * Per-bank holder of pending bank alarms. It has one AlarmItems list each for DC voltage, DC
 * current and ambient temperature, created once and never replaced. It also has a single nullable
 * slot each for the discharge and equalizing-charge alarms.
 */
using Pelbenix.Bms.Domain;

namespace Pelbenix.Bms.DataAccessLayer.Alarm {
    internal class BankAlarmIndexer {
        public AlarmItems DcVoltAlarms => _dcVoltAlarms;
        public AlarmItems DcCurrAlarms => _dcCurrAlarms;
        public AlarmItems AmTempAlarms => _amTempAlarms;
        public AlarmItem DisCharge { get; set; }
        public AlarmItem NeedEqualizingCharge { get; set; }

        private readonly AlarmItems _dcVoltAlarms = new AlarmItems();
        private readonly AlarmItems _dcCurrAlarms = new AlarmItems();
        private readonly AlarmItems _amTempAlarms = new AlarmItems();
    }
}
