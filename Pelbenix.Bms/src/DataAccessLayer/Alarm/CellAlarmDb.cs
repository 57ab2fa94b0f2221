using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Pelbenix.Bms.AlarmService;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;

namespace Pelbenix.Bms.DataAccessLayer.Alarm {
    /// <summary>
    /// Active cell alarms, keyed by alarm id, plus a per-bank, per-cell index used to skip
    /// duplicates and to find what to clear. The cell twin of BankAlarmDb.
    /// </summary>
    public class CellAlarmDb {
        public ConcurrentDictionary<Guid, AlarmItem> Items => _items;

        public AlarmItem AddCellVoltAlarm(Bank bank, int cellNo, Voltage value) {
            var state = value.State;
            var standValue = bank.AlarmStandards.CellVoltage.GetValue(state);
            var alarmItem = _alarmItemFactory.NewCellAlarmItem(
                bank.Id, cellNo, AlarmCellSubCategory.CellVolt, state, 0, standValue, value.Value);
            AddIfNew(GetIndexer(bank.Id).GetVoltAlarms(cellNo), alarmItem);
            return alarmItem;
        }

        public bool TryClearVoltAlarm(Bank bank, int cellNo, Voltage value, out AlarmItem[] cleard) {
            var standards = bank.AlarmStandards.CellVoltage;
            return TryClear(GetIndexer(bank.Id).GetVoltAlarms(cellNo), out cleard,
                item => standards.GetValue((HighLowState)item.DescType), 0, value.Value);
        }

        public AlarmItem AddCellTempAlarm(Bank bank, int cellNo, Temperature value) {
            var state = value.State;
            var standValue = bank.AlarmStandards.CellTemperature.GetValue(state);
            var alarmItem = _alarmItemFactory.NewCellAlarmItem(
                bank.Id, cellNo, AlarmCellSubCategory.CellTemp, state, 0, standValue, value.Value);
            AddIfNew(GetIndexer(bank.Id).GetTempAlarms(cellNo), alarmItem);
            return alarmItem;
        }

        public bool TryClearTempAlarm(Bank bank, int cellNo, Temperature value, out AlarmItem[] cleard) {
            var standards = bank.AlarmStandards.CellTemperature;
            return TryClear(GetIndexer(bank.Id).GetTempAlarms(cellNo), out cleard,
                item => standards.GetValue((HighLowState)item.DescType), 0, value.Value);
        }

        /// <summary>
        /// With isSiemens the alarm is judged on conductance: the limit and value are in siemens.
        /// </summary>
        public AlarmItem AddCellResistAlarm(Bank bank, int cellNo, Resistance value, bool isSiemens) {
            var state = value.State;
            var standards = bank.AlarmStandards;
            var alarmItem = isSiemens
                ? _alarmItemFactory.NewCellAlarmItem(bank.Id, cellNo, AlarmCellSubCategory.CellResistance, state,
                    standards.CellSiemens.SiemensRef, standards.CellSiemens.GetValue(state), value.Siemens)
                : _alarmItemFactory.NewCellAlarmItem(bank.Id, cellNo, AlarmCellSubCategory.CellResistance, state,
                    standards.CellResistance.ResistRef, standards.CellResistance.GetValue(state), value.Value);
            AddIfNew(GetIndexer(bank.Id).GetResistAlarms(cellNo), alarmItem);
            return alarmItem;
        }

        public bool TryClearResistAlarm(Bank bank, int cellNo, Resistance value, out AlarmItem[] cleard, bool isSiemens) {
            var standards = bank.AlarmStandards;
            return isSiemens
                ? TryClear(GetIndexer(bank.Id).GetResistAlarms(cellNo), out cleard,
                    item => standards.CellSiemens.GetValue((State)item.DescType), standards.CellSiemens.SiemensRef, value.Siemens)
                : TryClear(GetIndexer(bank.Id).GetResistAlarms(cellNo), out cleard,
                    item => standards.CellResistance.GetValue((State)item.DescType), standards.CellResistance.ResistRef, value.Value);
        }

        public List<AlarmItem> GetCellAlarmItemOfBank(Guid bankId) {
            return _items.Where(pair =>
                    pair.Value.TargetId == bankId &&
                    pair.Value.AlarmCategory == AlarmCategory.Cell)
                .Select(pair => pair.Value).ToList();
        }

        /// <summary>
        /// Reloads a stored active alarm without writing it again.
        /// </summary>
        public void Init(AlarmItem item) {
            _items.AddOrUpdate(item.Id, item, (g, alarmItem) => item);
            var indexer = GetIndexer(item.TargetId);
            switch ((AlarmCellSubCategory)item.SubCategory) {
                case AlarmCellSubCategory.CellVolt:
                    indexer.GetVoltAlarms(item.CellNo).Add(item);
                    break;
                case AlarmCellSubCategory.CellTemp:
                    indexer.GetTempAlarms(item.CellNo).Add(item);
                    break;
                case AlarmCellSubCategory.CellResistance:
                    indexer.GetResistAlarms(item.CellNo).Add(item);
                    break;
            }
        }

        private void AddIfNew(AlarmItems alarms, AlarmItem alarmItem) {
            // As in BankAlarmDb, a duplicate is neither stored nor written.
            if (alarms.CheckAddable(alarmItem)) {
                alarms.Add(alarmItem);
                _items.AddOrUpdate(alarmItem.Id, alarmItem, (guid, old) => alarmItem);
                if (TryGetRepository(out var memRepo, out var hisRepo)) {
                    memRepo.AddAlarmAtFirst(alarmItem);
                    hisRepo.AddAlarmAtFirst(alarmItem);
                }
            }
        }

        /// <summary>
        /// Clears every alarm of the list made up to now; each clearing tag records the limit of
        /// the state the alarm was raised with and the present value.
        /// </summary>
        private bool TryClear(AlarmItems alarms, out AlarmItem[] cleard, Func<AlarmItem, double> limitOf,
            double refValue, double value) {
            var now = DateTime.Now;
            var result = alarms.TryRemoveByTime(now, out cleard);
            if (result) {
                foreach (var alarmItem in cleard) {
                    alarmItem.LastestTag = _alarmItemFactory.NewClearAlarmTag(alarmItem.Id,
                        now, refValue, limitOf(alarmItem), value);
                    alarmItem.State = AlarmProcessState.Clear;
                    _items.TryRemove(alarmItem.Id, out _);
                    if (TryGetRepository(out var memRepo, out var hisRepo)) {
                        memRepo.Delete<AlarmItem>(alarmItem.Id);
                        hisRepo.UpdateClearAlarm(alarmItem);
                    }
                }
            }
            return result;
        }

        private CellAlarmIndexer GetIndexer(Guid bankId) {
            return _indexPerBankId.GetOrAdd(bankId, guid => new CellAlarmIndexer());
        }

        private static bool TryGetRepository(out IMemRepotitory memRepo, out IHistoryRepository hisRepo) {
            var repoFactory = ServerContext.Instance.RepositoryContainer;
            memRepo = repoFactory?.MemRepository;
            hisRepo = repoFactory?.HistoryRepository;
            return memRepo != null && hisRepo != null;
        }

        private readonly ConcurrentDictionary<Guid, AlarmItem> _items = new ConcurrentDictionary<Guid, AlarmItem>();
        private readonly ConcurrentDictionary<Guid, CellAlarmIndexer> _indexPerBankId = new ConcurrentDictionary<Guid, CellAlarmIndexer>();
        private readonly AlarmItemFactory _alarmItemFactory = new AlarmItemFactory();
    }
}
