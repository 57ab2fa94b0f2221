/*
 * Keeps the live bank-level alarms in memory and mirrors each raise and each clear to the memory
 * and history repositories. DC voltage, DC current and ambient temperature alarms go into per-bank
 * AlarmItems lists that are checked for duplicates, while the discharge and equalizing-charge
 * alarms each take a single slot in the bank's BankAlarmIndexer. Every raised alarm enters _items
 * through AddNewAlarm. Clearing stamps a clear tag on the item, then ClearAlarm marks it Clear and
 * removes it. Init rebuilds _items and the per-bank slots from stored alarms, so reloaded alarms
 * take part in duplicate checks and can be cleared.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Pelbenix.Bms.AlarmService;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;

namespace Pelbenix.Bms.DataAccessLayer.Alarm {
    public class BankAlarmDb {
        /// <summary>
        /// Exposes the live dictionary itself, keyed by alarm id, so holders see later raises and
        /// clears.
        /// </summary>
        public ConcurrentDictionary<Guid, AlarmItem> Items => _items;
        public AlarmItemFactory AlarmItemFactory => _alarmItemFactory;

        #region 增加报警

        /// <summary>注释
        /// 添加新的直流电压警报
        /// </summary>
        /// <param name="bank">组</param>
        /// <param name="value">直流数据</param>
        /// <returns></returns>
        public AlarmItem AddBankDcVoltAlarm(Pelbenix.Bms.Domain.Bank bank, BankDc value) {
            // The limit recorded in the alarm is the one for the state the reading reports, taken
            // from the bank's DC voltage standard.
            var standards = bank.AlarmStandards.DcVoltage;
            var state = value.VoltState;
            var standValue = standards.GetValue(state);
            var alarmItem = _alarmItemFactory.NewBankAlarmItem(
                bank.Id, AlarmBankSubCategory.DcVoltage, state, standValue, value.Voltage);
            var indexer = GetIndexer(alarmItem.TargetId);
            // A duplicate is neither stored nor published. The newly built item is still returned,
            // so the result does not show whether it was recorded.
            if (indexer.DcVoltAlarms.CheckAddable(alarmItem)) {
                indexer.DcVoltAlarms.Add(alarmItem);
                AddNewAlarm(alarmItem);
            }
            return alarmItem;
        }

        /// <summary>注释
        /// 检查并清除直流电压警报
        /// </summary>
        /// <param name="bank"></param>
        /// <param name="bankDc"></param>
        /// <param name="cleard"></param>
        /// <returns></returns>
        public bool TryClearDcVoltAlarm(Pelbenix.Bms.Domain.Bank bank, BankDc bankDc, out AlarmItem[] cleard) {
            // The voltage is not compared with any limit here. Every pending DC voltage alarm made
            // at or before now is removed, and the current voltage is only written into each clear
            // tag.
            var now = DateTime.Now;
            var standards = bank.AlarmStandards.DcVoltage;
            var voltage = bankDc.Voltage;

            var indexer = GetIndexer(bank.Id);
            var result = indexer.DcVoltAlarms.TryRemoveByTime(now, out cleard);

            if (result) {
                foreach (var alarmItem in cleard) {
                    // DescType holds the HighLowState the alarm was raised with, so the clear tag
                    // carries the same limit that triggered it.
                    var state = (HighLowState)alarmItem.DescType;
                    var standValue = standards.GetValue(state);
                    var clearTag = _alarmItemFactory.NewClearAlarmTag(alarmItem.Id,
                        now, 0, standValue, voltage);
                    // The tag is set before ClearAlarm, so the item passed to UpdateClearAlarm
                    // already carries it.
                    alarmItem.LastestTag = clearTag;
                    ClearAlarm(alarmItem);
                }
            }

            return result;
        }

        /// <summary>注释
        /// 添加新的直流电流报警
        /// </summary>
        /// <param name="bank"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public AlarmItem AddBankDcCurrAlarm(Pelbenix.Bms.Domain.Bank bank, BankDc value) {
            // Same flow as the DC voltage alarm, using the DC current standard, the current state
            // and the measured current.
            var standards = bank.AlarmStandards.DcCurrent;
            var state = value.CurrState;
            var standValue = standards.GetValue(state);
            var alarmItem = _alarmItemFactory.NewBankAlarmItem(
                bank.Id, AlarmBankSubCategory.DcCurrent, state, standValue, value.Current);
            var indexer = GetIndexer(alarmItem.TargetId);
            if (indexer.DcCurrAlarms.CheckAddable(alarmItem)) {
                indexer.DcCurrAlarms.Add(alarmItem);
                AddNewAlarm(alarmItem);
            }
            return alarmItem;
        }

        /// <summary>注释
        /// 检查并清除直流电流警报
        /// </summary>
        /// <param name="bank"></param>
        /// <param name="bankDc"></param>
        /// <param name="cleard"></param>
        /// <returns></returns>
        public bool TryClearDcCurrAlarm(Pelbenix.Bms.Domain.Bank bank, BankDc bankDc, out AlarmItem[] cleard) {
            // Same clearing as for DC voltage: every pending current alarm up to now is removed,
            // and the present current is recorded in each clear tag.
            var now = DateTime.Now;
            var standards = bank.AlarmStandards.DcCurrent;
            var current = bankDc.Current;

            var indexer = GetIndexer(bank.Id);
            var result = indexer.DcCurrAlarms.TryRemoveByTime(now, out cleard);

            if (result) {
                foreach (var alarmItem in cleard) {
                    var state = (HighLowState)alarmItem.DescType;
                    var standValue = standards.GetValue(state);
                    var clearTag = _alarmItemFactory.NewClearAlarmTag(alarmItem.Id,
                        now, 0, standValue, current);
                    alarmItem.LastestTag = clearTag;
                    ClearAlarm(alarmItem);
                }
            }

            return result;
        }

        /// <summary>注释
        /// 添加电池室温度报警
        /// </summary>
        /// <param name="bank"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public AlarmItem AddBankAmbientTempAlarm(Pelbenix.Bms.Domain.Bank bank, AmbientTemp value) {
            // Same flow as the DC voltage alarm, using the ambient temperature standard and the
            // reading's state and value.
            var standards = bank.AlarmStandards.AmbientTemperature;
            var state = value.State;
            var standValue = standards.GetValue(state);
            var alarmItem = _alarmItemFactory.NewBankAlarmItem(
                bank.Id, AlarmBankSubCategory.AmbientTemp, state, standValue, value.Value);
            var indexer = GetIndexer(alarmItem.TargetId);
            if (indexer.AmTempAlarms.CheckAddable(alarmItem)) {
                indexer.AmTempAlarms.Add(alarmItem);
                AddNewAlarm(alarmItem);
            }
            return alarmItem;
        }

        /// <summary>注释
        /// 检查并清除电池室温度警报
        /// </summary>
        /// <param name="bank"></param>
        /// <param name="temp"></param>
        /// <param name="cleard"></param>
        /// <returns></returns>
        public bool TryClearAmbientTempAlarm(Pelbenix.Bms.Domain.Bank bank, AmbientTemp temp, out AlarmItem[] cleard) {
            // Removes every pending ambient temperature alarm up to now and records the present
            // temperature in each clear tag.
            var now = DateTime.Now;
            var standards = bank.AlarmStandards.AmbientTemperature;
            var temperature = temp.Value;

            var indexer = GetIndexer(bank.Id);
            var result = indexer.AmTempAlarms.TryRemoveByTime(now, out cleard);

            if (result) {
                foreach (var alarmItem in cleard) {
                    var state = (HighLowState)alarmItem.DescType;
                    var standValue = standards.GetValue(state);
                    var clearTag = _alarmItemFactory.NewClearAlarmTag(alarmItem.Id,
                        now, 0, standValue, temperature);
                    alarmItem.LastestTag = clearTag;
                    ClearAlarm(alarmItem);
                }
            }

            return result;
        }

        /// <summary>注释
        /// 添加一个均充报警
        /// </summary>
        /// <param name="bank"></param>
        /// <returns></returns>
        public AlarmItem AddBankEqualizingChargeAlarm(Pelbenix.Bms.Domain.Bank bank) {
            // There is no duplicate check: the bank's single slot is overwritten and a new alarm
            // is published on each call. The alarm records LowOverLimit as its limit and 0 as its
            // value.
            var standards = bank.AlarmStandards.NeedEqualizingCharge;
            var alarmItem = _alarmItemFactory.NewBankAlarmItem(
                bank.Id, AlarmBankSubCategory.NeedEqualizingCharge, standards.LowOverLimit, 0);
            var indexer = GetIndexer(alarmItem.TargetId);
            indexer.NeedEqualizingCharge = alarmItem;
            AddNewAlarm(alarmItem);
            return alarmItem;
        }

        /// <summary>注释
        /// 检查并清除均充警报
        /// </summary>
        /// <param name="bank"></param>
        /// <returns></returns>
        public AlarmItem ClearNeedEqualizingChargeAlarm(Pelbenix.Bms.Domain.Bank bank) {
            // Returns null when no alarm is pending, so a second call has no further effect.
            var indexer = GetIndexer(bank.Id);
            var alarmItem = indexer.NeedEqualizingCharge;
            if (alarmItem == null) {
                return null;
            }

            // The slot is emptied before the clear is published, so a following add starts a fresh
            // alarm.
            indexer.NeedEqualizingCharge = null;
            var standards = bank.AlarmStandards.NeedEqualizingCharge;
            var time = DateTime.Now;
            var clearTag = _alarmItemFactory.NewClearAlarmTag(alarmItem.Id,
                time, 0, standards.LowOverLimit, 0);
            alarmItem.LastestTag = clearTag;
            ClearAlarm(alarmItem);
            return alarmItem;
        }
        #endregion

        /// <summary>
        /// Scans all live alarms of every bank and returns a new list of only the Bank-category
        /// alarms that target this bank.
        /// </summary>
        public List<AlarmItem> GetBankAlarmItemOfBank(Guid bankId) {
            return _items.Where(pair =>
                    pair.Value.TargetId == bankId &&
                    pair.Value.AlarmCategory == AlarmCategory.Bank)
                .Select(pair => pair.Value).ToList();
        }

        /// <summary>
        /// The alarm records the Detect threshold and the current at the start of discharge. It
        /// overwrites the discharge slot without any duplicate check.
        /// </summary>
        public AlarmItem OnDischargeStart(Pelbenix.Bms.Domain.Bank bank, BankDc value) {
            var standards = bank.AlarmStandards.Discharge;
            var alarmItem = _alarmItemFactory.NewBankAlarmItem(bank.Id, AlarmBankSubCategory.Discharge, standards.Detect, value.Current);
            var indexer = GetIndexer(alarmItem.TargetId);
            indexer.DisCharge = alarmItem;
            AddNewAlarm(alarmItem);
            return alarmItem;
        }

        /// <summary>
        /// Returns null if no discharge alarm is pending. Otherwise the clear tag records the
        /// Release threshold and the current at the moment of stopping.
        /// </summary>
        public AlarmItem OnDischargeStop(Pelbenix.Bms.Domain.Bank bank, BankDc value) {
            var indexer = GetIndexer(bank.Id);
            var alarmItem = indexer.DisCharge;
            if (alarmItem == null) {
                return null;
            }

            indexer.DisCharge = null;
            var standards = bank.AlarmStandards.Discharge;
            var time = DateTime.Now;
            var clearTag = _alarmItemFactory.NewClearAlarmTag(alarmItem.Id,
                time, 0, standards.Release, value.Current);
            alarmItem.LastestTag = clearTag;
            ClearAlarm(alarmItem);
            return alarmItem;
        }

        /// <summary>
        /// Re-adding an existing id replaces the entry. The repositories are written only when both
        /// are present; otherwise the alarm lives only in memory.
        /// </summary>
        private void AddNewAlarm(AlarmItem item) {
            _items.AddOrUpdate(item.Id, item, (guid, alarmItem) => item);
            if (TryGetRepository(item.TargetId, out var memRepo,
                out var hisRepo)) {
                memRepo.AddAlarmAtFirst(item);
                hisRepo.AddAlarmAtFirst(item);
            }
        }

        private void ClearAlarm(AlarmItem item) {
            // The memory repository drops the alarm by id, while the history repository receives
            // the updated item with state Clear and its clear tag.
            item.State = AlarmProcessState.Clear;
            _items.TryRemove(item.Id, out _);
            if (TryGetRepository(item.TargetId, out var memRepo,
                out var hisRepo)) {
                memRepo.Delete<AlarmItem>(item.Id);
                hisRepo.UpdateClearAlarm(item);
            }
        }

        /// <summary>
        /// 获取或添加一个从箱柜id到箱柜内部报警位置的索引
        /// </summary>
        private BankAlarmIndexer GetIndexer(Guid bankId) {
            // An empty indexer is created on first use, so clearing a bank that has never raised
            // an alarm finds nothing instead of failing.
            return _indexPerBankId.GetOrAdd(bankId, guid => new BankAlarmIndexer());
        }

        /// <summary>
        /// Both repositories come from the shared ServerContext container. The result is true only
        /// when both are set.
        /// </summary>
        private static bool TryGetRepository(Guid bankId, out IMemRepotitory memRepo,
            out IHistoryRepository hisRepo) {
            var repoFactory = ServerContext.Instance.RepositoryContainer;
            memRepo = repoFactory.MemRepository;
            hisRepo = repoFactory.HistoryRepository;
            return memRepo != null && hisRepo != null;
        }

        public void Init(AlarmItem item) {
            // Unlike AddNewAlarm, this makes no duplicate check and writes nothing to the
            // repositories. A subcategory outside the cases below leaves the item only in _items.
            _items.AddOrUpdate(item.Id, item, (g, alarmItem) => item);
            var indexer = GetIndexer(item.TargetId);
            // Each known subcategory restores its slot, so a reloaded alarm can be cleared as
            // usual.
            switch ((AlarmBankSubCategory)item.SubCategory) {
                case AlarmBankSubCategory.DcVoltage:
                    indexer.DcVoltAlarms.Add(item);
                    break;
                case AlarmBankSubCategory.DcCurrent:
                    indexer.DcCurrAlarms.Add(item);
                    break;
                case AlarmBankSubCategory.AmbientTemp:
                    indexer.AmTempAlarms.Add(item);
                    break;
                case AlarmBankSubCategory.Discharge:
                    indexer.DisCharge = item;
                    break;
                case AlarmBankSubCategory.NeedEqualizingCharge:
                    indexer.NeedEqualizingCharge = item;
                    break;
            }
        }

        /// <summary>
        /// All live alarms of every bank, keyed by alarm id; entries are removed only by
        /// ClearAlarm.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, AlarmItem> _items = new ConcurrentDictionary<Guid, AlarmItem>();
        /// <summary>
        /// 箱柜id对应
        /// </summary>
        private readonly ConcurrentDictionary<Guid, BankAlarmIndexer> _indexPerBankId = new ConcurrentDictionary<Guid, BankAlarmIndexer>();
        private readonly AlarmItemFactory _alarmItemFactory = new AlarmItemFactory();
        private static CultureInfo _ici = CultureInfo.InvariantCulture;
    }
}
