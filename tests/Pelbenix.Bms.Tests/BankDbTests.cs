using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using Pelbenix.Bms.AlarmService;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;

namespace Pelbenix.Bms.Tests
{
    /// <summary>
    /// Readings set on a BankDb as the link services do, judged, counted and turned into alarms
    /// through the AlarmObserver singleton, with ServerContext holding a recording container.
    /// </summary>
    [TestFixture, NonParallelizable]
    public class BankDbTests
    {
        private RecordingRepositories _repos;
        // Each notification with the state the alarm had when it was sent (items change later).
        private readonly List<AlarmItem> _updates = new List<AlarmItem>();
        private readonly List<AlarmProcessState> _states = new List<AlarmProcessState>();

        [SetUp]
        public void SetUp()
        {
            _repos = new RecordingRepositories();
            ServerContext.Instance.InitRepositoryContainer(_repos);
            _updates.Clear();
            _states.Clear();
            AlarmObserver.Instance.UpdatedAlarmItem += OnUpdated;
        }

        [TearDown]
        public void TearDown()
        {
            AlarmObserver.Instance.UpdatedAlarmItem -= OnUpdated;
        }

        private void OnUpdated(AlarmObserver observer, AlarmItem item)
        {
            _updates.Add(item);
            _states.Add(item.State);
        }

        internal static BankDb NewBankDb(DeviceType type = DeviceType.BQMS)
        {
            var bank = new Bank
            {
                Id = Guid.NewGuid(), Name = "bank", NumOfCells = 4, CellList = new List<Cell>(),
                DeviceInfo = new DeviceInfo { Id = Guid.NewGuid(), DeviceType = type, DeviceState = DeviceState.NORMAL },
                BankDc = new BankDc { Time = DateTime.Now }
            };
            var s = bank.AlarmStandards;
            s.CellVoltage = new HighLowAlarmStandard { IsEnable = true, HighOverLimit = 2.4, HighWarningLimit = 2.3, LowWarningLimit = 1.9, LowOverLimit = 1.8 };
            s.CellTemperature = new HighLowAlarmStandard { IsEnable = true, HighOverLimit = 50, HighWarningLimit = 40, LowWarningLimit = 0, LowOverLimit = -10 };
            s.CellResistance = new ResistanceAlarmStandard { IsEnable = true, ResistRef = 2.0, OhmWarnLimit = 120, OhmFailLimit = 150 };
            s.DcVoltage = new HighLowAlarmStandard { IsEnable = true, HighOverLimit = 58, HighWarningLimit = 56, LowWarningLimit = 46, LowOverLimit = 44 };
            s.DcCurrent = new HighLowAlarmStandard { IsEnable = false };
            s.Discharge = new DetectStandard { IsEnable = true, Detect = -5, Release = -1 };
            return new BankDb(bank);
        }

        private static void SetCell(BankDb db, int no, double v, double r, double t) =>
            db.SetCellValue(no, new Voltage { Value = v }, new Resistance { Value = r }, new Temperature { Value = t });

        [Test]
        public void ReadingsAreJudgedCountedAndSummarised()
        {
            var db = NewBankDb();
            SetCell(db, 1, 2.20, 2.1, 25);
            SetCell(db, 2, 2.45, 2.5, 45);   // volt over, resistance warn (>= 2.4), temp warn
            SetCell(db, 3, 2.35, 3.2, 55);   // volt warn, resistance fail (>= 3.0), temp over
            SetCell(db, 4, 1.75, 2.0, -5);   // volt low over, temp low warn
            db.BankDc = new BankDc { Voltage = 59, Current = 2, Time = DateTime.Now };

            var cells = db.Bank.CellList;
            Assert.That(cells.Select(c => c.Voltage.State), Is.EqualTo(new[]
                { HighLowState.NORMAL, HighLowState.HIGH_OVER, HighLowState.HIGH_WARN, HighLowState.LOW_OVER }));
            Assert.That(cells.Select(c => c.Resistance.State), Is.EqualTo(new[] { State.NORMAL, State.WARNING, State.FAIL, State.NORMAL }));
            Assert.That(cells.Select(c => c.Temperature.State), Is.EqualTo(new[]
                { HighLowState.NORMAL, HighLowState.HIGH_WARN, HighLowState.HIGH_OVER, HighLowState.LOW_WARN }));
            Assert.That(db.BankDc.VoltState, Is.EqualTo(HighLowState.HIGH_OVER));

            var summary = db.AlarmSummary;
            Assert.That(new[] { summary.CellVolt.NumOfHighOver, summary.CellVolt.NumOfHighWarning, summary.CellVolt.NumOfLowOver }, Is.EqualTo(new[] { 1, 1, 1 }));
            Assert.That(new[] { summary.CellResistance.NumOfWarn, summary.CellResistance.NumOfOver }, Is.EqualTo(new[] { 1, 1 }));
            Assert.That(summary.DcVoltage.NumOfHighOver, Is.EqualTo(1));

            var volt = db.CellStatistic.CellVolt;
            Assert.That(new[] { volt.HighNo, volt.LowNo }, Is.EqualTo(new[] { 2, 4 }));
            Assert.That(volt.Average, Is.EqualTo(2.1875).Within(0.001));
            Assert.That(db.CellStatistic.CellTemp.High, Is.EqualTo(55));

            // A reading back in range moves the counter back down.
            SetCell(db, 2, 2.2, 2.1, 25);
            Assert.That(summary.CellVolt.NumOfHighOver, Is.EqualTo(0));
            Assert.That(summary.CellResistance.NumOfWarn, Is.EqualTo(0));
            Assert.That(_repos.Has("History.AddOrUpdate(Cell)"), Is.True);
        }

        [Test]
        public void CellAlarmOpensOnceAndClearsWhenBackInRange()
        {
            var db = NewBankDb();
            db.SetCellVoltage(new[] { new Voltage { Value = 2.2 }, new Voltage { Value = 2.5 } }, 1, 1);

            Assert.That(_updates, Has.Count.EqualTo(1));
            var alarm = _updates[0];
            Assert.That(_states[0], Is.EqualTo(AlarmProcessState.Outbreak));
            Assert.That(new object[] { alarm.AlarmCategory, alarm.CellNo, (HighLowState)alarm.DescType, alarm.OutbreakLimit, alarm.OutbreakValue },
                Is.EqualTo(new object[] { AlarmCategory.Cell, 2, HighLowState.HIGH_OVER, 2.4, 2.5 }));
            Assert.That(AlarmObserver.Instance.CellAlarmDb.GetCellAlarmItemOfBank(db.Id).Single().Id, Is.EqualTo(alarm.Id));
            Assert.That(_repos.Has("History.AddAlarmAtFirst(AlarmItem)"), Is.True);

            // The same state again raises nothing.
            db.SetCellVoltage(new[] { new Voltage { Value = 2.2 }, new Voltage { Value = 2.6 } }, 1, 1);
            Assert.That(_updates, Has.Count.EqualTo(1));

            db.SetCellVoltage(new[] { new Voltage { Value = 2.2 }, new Voltage { Value = 2.2 } }, 1, 1);
            Assert.That(_updates, Has.Count.EqualTo(2));
            var cleared = _updates[1];
            Assert.That(cleared.Id, Is.EqualTo(alarm.Id));
            Assert.That(_states[1], Is.EqualTo(AlarmProcessState.Clear));
            Assert.That(cleared.LastestTag.State, Is.EqualTo(AlarmProcessState.Clear));
            Assert.That(cleared.LastestTag.Value, Is.EqualTo(2.2));
            Assert.That(AlarmObserver.Instance.CellAlarmDb.GetCellAlarmItemOfBank(db.Id), Is.Empty);
            Assert.That(_repos.Has("History.UpdateClearAlarm(AlarmItem)"), Is.True);
        }

        [Test]
        public void AmbientTemperatureAlarmSetsTheBankState()
        {
            var db = NewBankDb();
            db.AlarmStandards.AmbientTemperature = new HighLowAlarmStandard { IsEnable = true, HighOverLimit = 40, HighWarningLimit = 35, LowWarningLimit = 0, LowOverLimit = -10 };
            SetCell(db, 1, 2.2, 2.1, 25);
            db.AmbientTemp = new AmbientTemp { Value = 45 };
            Assert.That(db.Bank.State, Is.EqualTo(State.FAIL));
        }

        [Test]
        public void EqualizingChargeAlarmReloadedAtStartClearsWhenCellsRecover()
        {
            var db = NewBankDb();
            db.AlarmStandards.NeedEqualizingCharge = new LowAlarmStandard { IsEnable = true, LowOverLimit = 2.0 };
            db.Bank.NeedEqualizingCharge = true;
            var stored = new AlarmItemFactory().NewBankAlarmItem(db.Id, AlarmBankSubCategory.NeedEqualizingCharge, 2.0, 0);
            AlarmObserver.Instance.Init(new[] { stored });

            db.SetCellVoltage(new[] { new Voltage { Value = 2.2 } }, 1, 1);
            Assert.That(db.Bank.NeedEqualizingCharge, Is.False);
            Assert.That(AlarmObserver.Instance.BankAlarmDb.GetBankAlarmItemOfBank(db.Id), Is.Empty);
        }

        [Test]
        public void WorseningKeepsTheWarningAndEasingReplacesBoth()
        {
            var db = NewBankDb();
            db.BankDc = new BankDc { Voltage = 57, Time = DateTime.Now };   // high warn
            db.BankDc = new BankDc { Voltage = 59, Time = DateTime.Now };   // high over: warning stays open
            var open = AlarmObserver.Instance.BankAlarmDb.GetBankAlarmItemOfBank(db.Id);
            Assert.That(open.Select(a => (HighLowState)a.DescType), Is.EquivalentTo(new[] { HighLowState.HIGH_WARN, HighLowState.HIGH_OVER }));

            db.BankDc = new BankDc { Voltage = 57, Time = DateTime.Now };   // eased: both cleared, a new warning opened
            open = AlarmObserver.Instance.BankAlarmDb.GetBankAlarmItemOfBank(db.Id);
            Assert.That(open.Select(a => (HighLowState)a.DescType), Is.EqualTo(new[] { HighLowState.HIGH_WARN }));
            Assert.That(_states.Skip(2), Is.EqualTo(new[] { AlarmProcessState.Clear, AlarmProcessState.Clear, AlarmProcessState.Outbreak }));

            db.BankDc = new BankDc { Voltage = 43, Time = DateTime.Now };   // crossed to the low side
            open = AlarmObserver.Instance.BankAlarmDb.GetBankAlarmItemOfBank(db.Id);
            Assert.That(open.Select(a => (HighLowState)a.DescType), Is.EqualTo(new[] { HighLowState.LOW_OVER }));
        }

        [Test]
        public void DischargeStartsBelowDetectAndEndsAtRelease()
        {
            var db = NewBankDb();
            db.BankDc = new BankDc { Voltage = 50, Current = -3, Time = DateTime.Now };   // between detect and release
            Assert.That(db.DeviceInfo.IsDischarging, Is.False);

            db.BankDc = new BankDc { Voltage = 50, Current = -6, Time = DateTime.Now };
            Assert.That(db.DeviceInfo.DeviceState, Is.EqualTo(DeviceState.DISCHARGE_MODE));
            Assert.That(db.Bank.DischargeId, Is.Not.EqualTo(Guid.Empty));
            Assert.That(_repos.Has("Info.Add(DischargeInfo)") && _repos.Has("DisLog.Add(LogBankData)"), Is.True);
            var alarm = AlarmObserver.Instance.BankAlarmDb.GetBankAlarmItemOfBank(db.Id).Single();
            Assert.That((AlarmBankSubCategory)alarm.SubCategory, Is.EqualTo(AlarmBankSubCategory.Discharge));

            db.BankDc = new BankDc { Voltage = 50, Current = -3, Time = DateTime.Now };   // still discharging
            Assert.That(db.DeviceInfo.IsDischarging, Is.True);

            db.BankDc = new BankDc { Voltage = 50, Current = -1, Time = DateTime.Now };
            Assert.That(db.DeviceInfo.DeviceState, Is.EqualTo(DeviceState.NORMAL));
            Assert.That(db.Bank.DischargeId, Is.EqualTo(Guid.Empty));
            Assert.That(_repos.Has("Info.UpdateDisChageEnd(DischargeInfo)"), Is.True);
            Assert.That(AlarmObserver.Instance.BankAlarmDb.GetBankAlarmItemOfBank(db.Id), Is.Empty);
            Assert.That(_states, Is.EqualTo(new[] { AlarmProcessState.Outbreak, AlarmProcessState.Clear }));
        }
    }
}
