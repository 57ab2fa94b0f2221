using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;

namespace Pelbenix.Module.DataService.MariadbMybatis.Tests
{
    /// <summary>
    /// Extends Pelbenix.Bms.Tests' BankDbTests.CellAlarmOpensOnceAndClearsWhenBackInRange: the same cell-voltage
    /// alarm, with ServerContext holding this container, leaves rows in MariaDB.
    /// </summary>
    [TestFixture, NonParallelizable]
    public class AlarmLifecycleTests
    {
        [TearDown]
        public void TearDown()
        {
            ServerContext.Instance.InitRepositoryContainer(null);
        }

        [Test]
        public void CellAlarmIsStoredLiveAndInHistoryThenClearedInBoth()
        {
            IRepositoryContainer rc = new RepositoryContainer();
            ServerContext.Instance.InitRepositoryContainer(rc);
            var bank = new Bank
            {
                Id = Guid.NewGuid(), Name = "bank", NumOfCells = 2, CellList = new List<Cell>(),
                DeviceInfo = new DeviceInfo {Id = Guid.NewGuid(), DeviceType = DeviceType.BQMS, DeviceState = DeviceState.NORMAL},
                BankDc = new BankDc {Time = DateTime.Now}
            };
            bank.AlarmStandards.CellVoltage = new HighLowAlarmStandard {IsEnable = true, HighOverLimit = 2.4, HighWarningLimit = 2.3, LowWarningLimit = 1.9, LowOverLimit = 1.8};
            var db = new BankDb(bank);

            db.SetCellVoltage(new[] {new Voltage {Value = 2.2}, new Voltage {Value = 2.5}}, 1, 1);
            var live = rc.MemRepository.FindAll<AlarmItem>().Single(a => a.TargetId == bank.Id);
            Assert.That(new object[] {live.CellNo, live.OutbreakValue, live.LastestTag.State}, Is.EqualTo(new object[] {2, 2.5, AlarmProcessState.Outbreak}));

            db.SetCellVoltage(new[] {new Voltage {Value = 2.2}, new Voltage {Value = 2.2}}, 1, 1);
            Assert.That(rc.MemRepository.FindAll<AlarmItem>().Where(a => a.TargetId == bank.Id), Is.Empty);
            var stored = rc.HistoryRepository.GetAlarmHistory(AlarmCategory.Cell, bank.Id).Single();
            Assert.That(stored.Id, Is.EqualTo(live.Id));
            Assert.That(new object[] {stored.State, stored.LastestTag.State, stored.LastestTag.Value, stored.ReleaseTime.HasValue},
                Is.EqualTo(new object[] {AlarmProcessState.Clear, AlarmProcessState.Clear, 2.2, true}));
        }
    }
}
