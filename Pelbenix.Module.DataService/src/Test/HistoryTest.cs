/*
 * NUnit fixture that exercises the alarm and cell history store, together with the in-memory
 * repository, through one RepositoryContainer and HistorySessionFactory. DatabaseCreate and
 * TableCreate prepare the schema. InsertAlarmTest writes alarms to both repositories, then reads
 * them back. InsertCellTest inserts nothing, so it relies on history rows that already exist for a
 * fixed bank.
 */
using NUnit.Framework;
using System;

using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Module.DataService.MariadbMybatis;
using Pelbenix.Module.DataService.MariadbMybatis.Repository;
using Pelbenix.Module.DataService.MariadbMybatis.Repository.History;

namespace Pelbenix.Module.DataService.MariadbMybatis.Test
{
    // 간단히만 Test 하였음,
    [TestFixture]
    class HistoryTest
    {
        private IRepositoryContainer _repositoryContainer = null;
        private HistorySessionFactory _historySessionFactory = null;

        /// <summary>
        /// NUnit builds one instance of the fixture, so all its tests share this container and
        /// factory and any state they hold.
        /// </summary>
        public HistoryTest()
        {
            _repositoryContainer = new RepositoryContainer();
            _historySessionFactory = new HistorySessionFactory();
        }

        [Test]
        public void DatabaseCreate()
        {
            _historySessionFactory.CheckHistoryDatabase();
        }

        [Test]
        public void TableCreate()
        {
            _historySessionFactory.CreateHistoryTalbe();
        }

        [Test]
        public void InsertAlarmTest()
        {
            // A fresh bank id keeps the history queries below from matching rows left behind by
            // earlier runs.
            Guid BankId = Guid.NewGuid();

            var MemRepository = _repositoryContainer.MemRepository;
            var HistoryRepository = _repositoryContainer.HistoryRepository;

            var factory = new Bms.AlarmService.AlarmItemFactory();
            AlarmItem bankAlarmItem = factory.NewBankAlarmItem(BankId, AlarmBankSubCategory.DcVoltage, HighLowState.HIGH_OVER, 3.5, 4.2);
            // Each alarm goes to both the in-memory store and history. The loop below can then
            // compare tags in memory, while the final count reads history.
            MemRepository.AddAlarmAtFirst(bankAlarmItem);
            HistoryRepository.AddAlarmAtFirst(bankAlarmItem);

            AlarmItem cellAlarmItem = factory.NewCellAlarmItem(BankId, 1, AlarmCellSubCategory.CellVolt, HighLowState.HIGH_OVER, 0, 12, 12.4);
            MemRepository.AddAlarmAtFirst(cellAlarmItem);
            HistoryRepository.AddAlarmAtFirst(cellAlarmItem);

            // Only the two alarms added here are checked. Any other alarm in memory fails both id
            // tests and is skipped.
            foreach (var item in MemRepository.FindAll<AlarmItem>())
            {
                if (item.Id == bankAlarmItem.Id)
                {
                    Assert.That(item.LastestTag.Id, Is.EqualTo(bankAlarmItem.LastestTag.Id));
                }
                else if(item.Id == cellAlarmItem.Id)
                {
                    Assert.That(item.LastestTag.Id, Is.EqualTo(cellAlarmItem.LastestTag.Id));
                }
            }

            // The clear tag becomes the alarm's latest tag before UpdateClearAlarm, so history
            // receives the cleared state. Only after that is the alarm removed from the in-memory
            // store.
            var clearTag = factory.NewClearAlarmTag(cellAlarmItem.Id, DateTime.Now, 0, 12, 11);
            cellAlarmItem.LastestTag = clearTag;
            HistoryRepository.UpdateClearAlarm(cellAlarmItem);

            MemRepository.Delete<AlarmItem>(cellAlarmItem.Id);

            HistoryRepository.GetLastByCategory(AlarmCategory.Bank, BankId);

            // Under the Bank category the count is expected to be 1, which is only the bank alarm.
            // The cell alarm shares this bank id but was made by NewCellAlarmItem.
            Assert.That(HistoryRepository.GetAlarmHistory(AlarmCategory.Bank, BankId).Count, Is.EqualTo(1));
        }

        [Test]
        public void InsertCellTest()
        {
            // The bank id is fixed and nothing is inserted here, so every GreaterThan(0) check
            // passes only if history already holds rows for this bank inside the window.
            Guid BankId = Guid.Parse("441792b0-46a0-40d6-ad8a-274255d50159");

            var HistoryRepository = _repositoryContainer.HistoryRepository;

            var random = new Random();
            var yesterdayHoure = DateTime.Now.AddHours(-1);
            // The window spans two calendar days around today. For a run at 10:00 on day D, it
            // covers D-1 00:00 to D+1 00:00.
            var yesterday = DateTime.Today.AddDays(-1);
            var tomorrow = DateTime.Today.AddDays(1);
            
            Assert.That(HistoryRepository.GetHistoryDate(yesterday, tomorrow, BankId).Count, Is.GreaterThan(0));
            Assert.That(HistoryRepository.GetHistoryDateWithAll2(yesterday, tomorrow, BankId).Count, Is.GreaterThan(0));
            // The cell-number query takes its filter as one command object, limited here to cell 1
            // in the same window.
            PackCellNoPeriod cmd = new PackCellNoPeriod { CellNo = 1, BeginTime = yesterday, EndTime = tomorrow, BankId = BankId };
            Assert.That(HistoryRepository.GetHistoryByCellNo(cmd).Count, Is.GreaterThan(0));
            Assert.That(HistoryRepository.GetCellHistory(yesterday, tomorrow, BankId).Count, Is.GreaterThan(0));

        }
    }
}
