using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using NUnit.Framework;
using Pelbenix.Bms.AlarmService;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.DataAccessLayer.Alarm;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.Util;
using Pelbenix.Module.DataService.MariadbMybatis.Properties;

namespace Pelbenix.Module.DataService.MariadbMybatis.Tests
{
    [TestFixture]
    public class RepositoryTests
    {
        private IRepositoryContainer _rc;

        [OneTimeSetUp]
        public void Build()
        {
            _rc = new RepositoryContainer();
        }

        private static Bank NewBank()
        {
            var bankId = Guid.NewGuid();
            var deviceId = Guid.NewGuid();
            var channel = new DeviceChannel(deviceId);
            channel.UnitChannels.Add(new UnitChannel {Id = deviceId, UnitNo = 1, NumOfChannel = 12});
            channel.UnitChannels.Add(new UnitChannel {Id = deviceId, UnitNo = 2, NumOfChannel = 12});
            return new Bank
            {
                Id = bankId, Name = "Bank " + bankId, NumOfCells = 24, DeviceChannel = channel,
                DeviceInfo = new DeviceInfo {Id = deviceId, BankId = bankId, DeviceType = DeviceType.BQMS, LinkInfo = "127.0.0.1:9000", Period = 60},
                BankInfo = new BankInfo {Location = "Room 1", Manufacture = "Maker", ManufactureDate = DateTime.Today, InstallDate = DateTime.Today}
            };
        }

        [Test]
        public void BuildingOnAFreshServerCreatesDatabasesTablesAndAdmin()
        {
            var rc = DatabaseSetUp.Reset();

            var tables = new Dictionary<string, long>();
            using (var connection = new MySqlConnection("data source=" + Settings.Default.constr))
            {
                connection.Open();
                var cmd = new MySqlCommand("SELECT TABLE_SCHEMA, COUNT(*) FROM information_schema.TABLES " +
                                           "WHERE TABLE_SCHEMA IN ('info','mem','history','discharge') GROUP BY TABLE_SCHEMA", connection);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read()) tables[reader.GetString(0)] = reader.GetInt64(1);
                }
            }
            Assert.That(tables, Is.EquivalentTo(new Dictionary<string, long> {{"info", 12}, {"mem", 3}, {"history", 6}, {"discharge", 2}}));

            var admin = rc.InfoRepository.GetUser("admin").Single();
            Assert.That(admin.GroupName, Is.EqualTo("admin group"));
            Assert.That(admin.Authorization, Is.EqualTo("0123456789"));
        }

        [Test]
        public void RegisteringABankStoresItsRowsAndDeleteBankRemovesThem()
        {
            var bank = NewBank();
            _rc.InfoRepository.AddBankAtFirst(bank);

            var stored = _rc.InfoRepository.FindAll<Bank>().Single(b => b.Id == bank.Id);
            Assert.That(stored.DeviceInfo.LinkInfo, Is.EqualTo("127.0.0.1:9000"));
            Assert.That(stored.DeviceInfo.DeviceType, Is.EqualTo(DeviceType.BQMS));
            Assert.That(stored.BankInfo.Location, Is.EqualTo("Room 1"));
            Assert.That(_rc.InfoRepository.FindAll<UnitChannel>().Count(u => u.Id == bank.DeviceInfo.Id), Is.EqualTo(2));
            Assert.That(_rc.InfoRepository.FindAlarmStandards(bank.Id).Count, Is.EqualTo(10));

            _rc.DeleteBank(bank.Id);
            Assert.That(_rc.InfoRepository.FindAll<Bank>().Any(b => b.Id == bank.Id), Is.False);
            Assert.That(_rc.InfoRepository.FindAll<BankInfo>().Any(b => b.BankId == bank.Id), Is.False);
            Assert.That(_rc.InfoRepository.FindAlarmStandards(bank.Id), Is.Empty);
        }

        [Test]
        public void DeviceAndBankSettingUpdatesAreStored()
        {
            var bank = NewBank();
            var info = _rc.InfoRepository;
            info.AddBankAtFirst(bank);
            var device = bank.DeviceInfo;
            var measured = new DateTime(2024, 5, 1, 10, 0, 0);

            device.Period = 600;
            info.UpdatePeriod(device);
            device.DeviceNo = 7;
            info.UpdateDeviceNo(device);
            device.DeviceType = DeviceType.IPQMS;
            device.LinkInfo = "127.0.0.1:4917";
            info.UpdateLinkInfo(device);
            device.DeviceState = DeviceState.DISCHARGE_MODE;
            device.PeriodBeforeDis = 600;
            info.UpdateDisChargeMode(device);
            device.LastMeasuringResistanceTime = measured;
            info.UpdateMeasuringResistanceTime(device);
            bank.DischargeId = Guid.NewGuid();
            info.UpdateDischargeId(bank);
            bank.NeedEqualizingCharge = true;
            info.UpdateNeedEqualizingCharge(bank);
            info.UpdateAmbientTempCellNumber(bank.Id, 5);

            var stored = info.FindAll<Bank>().Single(b => b.Id == bank.Id);
            Assert.That(new object[] {stored.DeviceInfo.Period, stored.DeviceInfo.DeviceNo, stored.DeviceInfo.DeviceType, stored.DeviceInfo.LinkInfo,
                    stored.DeviceInfo.DeviceState, stored.DeviceInfo.PeriodBeforeDis, stored.DeviceInfo.LastMeasuringResistanceTime},
                Is.EqualTo(new object[] {600, 7, DeviceType.IPQMS, "127.0.0.1:4917", DeviceState.DISCHARGE_MODE, 600, measured}));
            Assert.That(stored.DischargeId, Is.EqualTo(bank.DischargeId));
            Assert.That(stored.NeedEqualizingCharge, Is.True);
            Assert.That(stored.BankInfo.AmbientTempCellNumber, Is.EqualTo(5));
            _rc.DeleteBank(bank.Id);
        }

        [Test]
        public void AlarmThresholdUpdateIsReadBackIntoAlarmStandards()
        {
            var bank = NewBank();
            _rc.InfoRepository.AddBankAtFirst(bank);
            var limits = new HighLowAlarmStandard {IsEnable = true, HighOverLimit = 2.6, HighWarningLimit = 2.4, LowWarningLimit = 1.9, LowOverLimit = 1.8};
            _rc.InfoRepository.Update(AlarmStandardsDbItem.Parse(bank.Id, AlarmStandardCode.CellVolt, limits));

            var standards = new AlarmStandards();
            foreach (var row in _rc.InfoRepository.FindAlarmStandards(bank.Id)) standards.SetDbData(row);
            Assert.That(standards.CellVoltage.IsEnable, Is.True);
            Assert.That(new[] {standards.CellVoltage.HighOverLimit, standards.CellVoltage.LowOverLimit}, Is.EqualTo(new[] {2.6, 1.8}));
            Assert.That(standards.DcVoltage.IsEnable, Is.False);
            _rc.DeleteBank(bank.Id);
        }

        [Test]
        public void UserSignInLookupPasswordChangeAndDelete()
        {
            var idName = "op" + Guid.NewGuid().ToString("N").Substring(0, 8);
            _rc.InfoRepository.Add(new User {IdName = idName, Name = "Operator", Password = AES.Encrypt("first"), GroupId = 1});

            var user = _rc.InfoRepository.GetUser(idName).Single();
            Assert.That(user.GroupName, Is.EqualTo("admin group"));
            _rc.InfoRepository.ChangePassword(user.Id, "second");
            Assert.That(AES.Decrypt(_rc.InfoRepository.SelectById(user.Id).Password), Is.EqualTo("second"));

            _rc.InfoRepository.DeleteUser(user.Id);
            Assert.That(_rc.InfoRepository.GetUser(idName), Is.Empty);
        }

        [Test]
        public void LiveAlarmIsStoredWithItsTagAndRemovedById()
        {
            var factory = new AlarmItemFactory();
            var bankId = Guid.NewGuid();
            var first = factory.NewCellAlarmItem(bankId, 3, AlarmCellSubCategory.CellVolt, HighLowState.HIGH_OVER, 0, 2.4, 2.5);
            var second = factory.NewBankAlarmItem(bankId, AlarmBankSubCategory.DcCurrent, HighLowState.HIGH_WARN, 10, 12);
            _rc.MemRepository.AddAlarmAtFirst(first);
            _rc.MemRepository.AddAlarmAtFirst(second);

            var stored = _rc.MemRepository.FindAll<AlarmItem>().Single(a => a.Id == first.Id);
            Assert.That(stored.LastestTag.Id, Is.EqualTo(first.LastestTag.Id));
            Assert.That(stored.SubCategory, Is.EqualTo((byte)AlarmCellSubCategory.CellVolt));

            _rc.MemRepository.Delete<AlarmItem>(first.Id);
            _rc.MemRepository.GetAlarmHistoryDelete(second.Id, second.MakeTime);
            Assert.That(_rc.MemRepository.FindAll<AlarmItem>().Where(a => a.TargetId == bankId), Is.Empty);
        }

        [Test]
        public void CellAndBankHistoryIsQueriedByPeriodAndDeletedByRecordTime()
        {
            var history = _rc.HistoryRepository;
            var bankId = Guid.NewGuid();
            var t1 = DateTime.Today.AddHours(1);
            var t2 = t1.AddHours(1);
            foreach (var time in new[] {t1, t2})
            {
                history.AddOrUpdate(new BankData {BankId = bankId, KeyTime = time, TotalVolt = 50, TotalCurrent = -3});
                for (int no = 1; no <= 2; no++)
                {
                    var cell = new Cell {BankId = bankId, CellNo = no, KeyTime = time, UpdateTime = time};
                    cell.Voltage.Value = 2.0;
                    history.InsertUpdateRecord(cell);
                }
            }
            var again = new Cell {BankId = bankId, CellNo = 2, KeyTime = t2, UpdateTime = t2};
            again.Voltage.Value = 2.25;
            history.InsertUpdateRecord(again);

            Assert.That(history.GetHistoryDate(t1.AddMinutes(-1), t2.AddMinutes(1), bankId), Is.EqualTo(new[] {t1, t2}));
            Assert.That(history.GetCellHistory(t1, t2, bankId).Count, Is.EqualTo(4));
            var withCells = history.GetHistoryDateWithAll2(t1, t2, bankId);
            Assert.That(withCells.Select(d => d.Cell2.Voltage.Value), Is.EqualTo(new[] {2.0, 2.25}));
            var cell2 = history.GetHistoryByCellNo(new PackCellNoPeriod {BankId = bankId, CellNo = 2, BeginTime = t2, EndTime = t2});
            Assert.That(cell2.Single().Voltage.Value, Is.EqualTo(2.25));

            history.GetHistoryDateDelete(t1, bankId);
            Assert.That(history.GetHistoryDate(t1, t2, bankId), Is.EqualTo(new[] {t2}));
            Assert.That(history.GetHistoryBankData(t1, t2, bankId).Single().KeyTime, Is.EqualTo(t2));
        }

        /// <summary>
        /// BankDb mails once when the counter reaches exactly 3, and a clear mail when the reset
        /// reports a count of 3 or more.
        /// </summary>
        [Test]
        public void ResistanceAlarmCounterCountsUpAndResetReturnsTheOldCount()
        {
            var history = _rc.HistoryRepository;
            var bankId = Guid.NewGuid();
            Assert.That(history.UpdateResistanceAlarmCount(bankId, 4, 0), Is.Null);
            var counts = Enumerable.Range(0, 3).Select(i => history.GetUpdateResistanceAlarmCountPlus(bankId, 4)).ToList();
            Assert.That(counts, Is.EqualTo(new int?[] {1, 2, 3}));
            Assert.That(history.UpdateResistanceAlarmCount(bankId, 4, 0), Is.EqualTo(3));
            Assert.That(history.GetUpdateResistanceAlarmCountPlus(bankId, 4), Is.EqualTo(1));
        }

        [Test]
        public void ExternalAlarmStatusFollowsTheLastStoredChange()
        {
            var history = _rc.HistoryRepository;
            var bankId = Guid.NewGuid();
            Assert.That(history.ExternalCurrentStatus(bankId, DryIo.DryDevice.HGM), Is.Null);
            history.Add(new ExternalAlarm {BankId = bankId, DeviceType = DryIo.DryDevice.HGM, Status = true});
            history.Add(new ExternalAlarm {BankId = bankId, DeviceType = DryIo.DryDevice.HGM, Status = false});
            Assert.That(history.ExternalCurrentStatus(bankId, DryIo.DryDevice.HGM), Is.False);

            var rows = history.ExternalHistory(new ExternalAlarmHistory {BankId = bankId, SDate = DateTime.Today, EDate = DateTime.Now.AddMinutes(1)});
            Assert.That(rows.Select(r => r.Status), Is.EqualTo(new[] {true, false}));
        }

        [Test]
        public void DischargeInfoAndLogRowsAreStored()
        {
            var discharge = new DischargeInfo {Id = Guid.NewGuid(), BankId = Guid.NewGuid(), StartTime = DateTime.Today, StartVoltage = 52, StartCurrent = -20};
            _rc.InfoRepository.Add(discharge);
            discharge.EndTime = DateTime.Today.AddHours(2);
            discharge.EndVoltage = 46.5;
            _rc.InfoRepository.UpdateDisChageEnd(discharge);
            var stored = _rc.InfoRepository.FindAll<DischargeInfo>().Single(d => d.Id == discharge.Id);
            Assert.That(new object[] {stored.EndTime, stored.EndVoltage, stored.StartCurrent}, Is.EqualTo(new object[] {discharge.EndTime, 46.5, -20.0}));

            var log = _rc.DisLogRepository;
            var logId = discharge.Id;
            // A second row of the same second replaces the first.
            log.Add(new LogBankData {LogId = logId, KeyTime = DateTime.Today, TotalVolt = 52});
            log.Add(new LogBankData {LogId = logId, KeyTime = DateTime.Today, TotalVolt = 51.5});
            var cell = new LogCell {LogId = logId, CellNo = 1, KeyTime = DateTime.Today};
            cell.Voltage.Value = 2.1;
            log.Add(cell);
            cell.Voltage.Value = 2.0;
            log.AddOrUpdate(cell);
            cell.Voltage.Value = 1.95;
            log.Add(cell);
            Assert.That(log.GetLogBanks(logId).Single().TotalVolt, Is.EqualTo(51.5));
            Assert.That(log.GetLogCells(logId).Single().Voltage.Value, Is.EqualTo(1.95));
        }

        [Test]
        public void AFailingItemRollsBackTheWholeList()
        {
            var id = Guid.NewGuid();
            _rc.InfoRepository.AddList(new List<Site> {new Site {Id = id, Name = "a"}, new Site {Id = id, Name = "b"}});
            Assert.That(_rc.InfoRepository.FindAll<Site>().Any(s => s.Id == id), Is.False);
        }
    }
}
