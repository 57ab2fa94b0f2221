/*
 * NUnit fixture that checks the info store. It creates the database and tables through
 * InfoSessionFactory, and runs bank, device, alarm-standard, discharge and channel operations
 * through the InfoRepository of a RepositoryContainer. InsertTest adds a full bank and checks
 * growth against counts read before the add, then re-reads the alarm standards. UpdateTest calls
 * the single-field update methods one after another, each after changing the field it targets.
 * SelectTest and the count checks depend on what the database holds when they run.
 */
using NUnit.Framework;
using System;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Module.DataService.MariadbMybatis;

namespace Pelbenix.Module.DataService.MariadbMybatis.Test
{
    /// <summary>
    /// Info DB Test는 그리 자세히 하지 않고, Get More Easy mybatis.net 검증용임.
    /// </summary>
    [TestFixture]
    public class InfodbTest
    {
        /// <summary>
        /// This nested enum hides the domain DeviceState by name inside the class. UpdateTest
        /// therefore writes Bms.Domain.DeviceState in full to reach the domain type.
        /// </summary>
        public enum DeviceState : byte
        { 
            UNKNOWN = 0,
            STOP = 1,
            MEASURING_RESISTANCE = 2,
            NORMAL = 3,
            DISCHARGE_MODE = 4,
            DISCHARGE_MEASURING_RESISTANCE = 5
        }

        private IRepositoryContainer _repositoryContainer = null;
        private Repository.Info.InfoSessionFactory _infoSessionFactory = null;

        /// <summary>
        /// This runs once for the fixture, so every test shares this container and factory.
        /// </summary>
        public InfodbTest()
        {
            _repositoryContainer = new RepositoryContainer();
            _infoSessionFactory = new Repository.Info.InfoSessionFactory();
        }

        /// <summary>
        /// 기본 nunit 테스트 동작 검증용.
        /// </summary>
        [Test]
        public void NunitBasic_Test()
        {
            int a = 4;
            int b = 3;
            // Sanity check of the test runner itself, with no database involved: 4 + 3 must equal
            // 7.
            Assert.That(a + b, Is.EqualTo(7));
        }

        [Test]
        public void CheckInfoDataBase()
        {
            _infoSessionFactory.CheckInfoDatabase();
        }

        [Test]
        public void CheckTables()
        {
            _infoSessionFactory.CreateInfoTables();
        }

        /// <summary>
        /// Builds one alarm standard set used by both InsertTest and UpdateTest. The high/low
        /// limits run from high over down to low over, for example 2.5 &gt; 2.1 &gt; 1.6 &gt; 1.4
        /// for DC voltage, and the discharge thresholds are negative. CellVoltage sets only its
        /// four limits and leaves IsEnable and Time unset.
        /// </summary>
        private static AlarmStandards CreateDefaultAlarmStandard()
        {
            // A single timestamp is taken once, so every standard that sets Time carries the same
            // value.
            var nowTime = DateTime.Now;
            var alarmDefaults = new AlarmStandards
            {
                DcVoltage = new HighLowAlarmStandard
                {
                    IsEnable = true,
                    HighOverLimit = 2.5,
                    HighWarningLimit = 2.1,
                    LowWarningLimit = 1.6,
                    LowOverLimit = 1.4,
                    Time = nowTime
                },
                DcCurrent = new HighLowAlarmStandard
                {
                    IsEnable = true,
                    HighOverLimit = 2.5,
                    HighWarningLimit = 2.1,
                    LowWarningLimit = 1.6,
                    LowOverLimit = 1.4,
                    Time = nowTime
                },
                Charge = new DetectStandard
                {
                    Detect = 100.2,
                    Release = 20.2,
                    Time = nowTime
                },
                Discharge = new DetectStandard
                {
                    Detect = -100.2,
                    Release = -5.5,
                    Time = nowTime
                },
                CellVoltage = new HighLowAlarmStandard
                {
                    HighOverLimit = 4.5,
                    HighWarningLimit = 4.4,
                    LowWarningLimit = 2.0,
                    LowOverLimit = 1.8
                }
            };

            return alarmDefaults;
        }

        [Test]
        public void SelectTest()
        {
            var InfoRepository = _repositoryContainer.InfoRepository;

            // The test expects exactly one bank in the table, so its result depends on what the
            // database holds at run time.
            Assert.That(InfoRepository.FindAll<Bank>().Count, Is.EqualTo(1));
        }

        [Test]
        public void InsertTest()
        {
            var InfoRepository = _repositoryContainer.InfoRepository;

            // The device id is fixed, while the bank id is new on each run.
            Guid DeviceId = Guid.Parse("F3000002-0127-0000-0001-000000000000");
            Guid bankId = Guid.NewGuid();

            var device = new DeviceInfo
            {
                Id = DeviceId,
                DeviceType = DeviceType.BMS,
                LinkInfo = "192.168.0.111:121",
                NumOfUnit = 23,
                NumOfCells = 192,
                BankId = bankId
            };

            var info = new BankInfo
            {
                Manufacture = "(주)샘플전지",
                ManufactureDate = DateTime.Now,
                Location = "예시동"
            };

            var unitChannel = new UnitChannel();
            unitChannel.Id = DeviceId;
            unitChannel.UnitNo = 1;
            unitChannel.NumOfChannel = 192;

            var bank = new Bank
            {
                Id = bankId,
                Name = "Test Bank1",
                NumOfCells = 192,
                DeviceInfo = device,
                BankInfo = info,
                AlarmStandards = CreateDefaultAlarmStandard()
            };

            // Counts are read before the add, so the checks below test growth by one rather than
            // absolute totals.
            var bankList = InfoRepository.FindAll<Bank>();
            var deviceList = InfoRepository.FindAll<DeviceInfo>();
            var oldBankCount = bankList.Count;
            var oldDevVCount = deviceList.Count;
            var oldInfoCount = InfoRepository.FindAll<BankInfo>().Count;

            // This is the only insert call in the test, yet the device and bank info counts are
            // both expected to grow. Adding the bank is therefore expected to add its device and
            // bank info too.
            InfoRepository.AddBankAtFirst(bank);

            // The bank name and the manufacturer are changed after the add and written through
            // separate Update calls. The reads below therefore check the updated values, not the
            // inserted ones.
            bank.Name = "My bank1";
            InfoRepository.Update(bank);
            bank.BankInfo.Manufacture = "Sample Maker";
            InfoRepository.Update(bank.BankInfo);

            Assert.That(InfoRepository.FindAll<DeviceInfo>().Count, Is.EqualTo(oldDevVCount + 1));

            bankList = InfoRepository.FindAll<Bank>();
            Assert.That(bankList.Count, Is.EqualTo(oldBankCount + 1));
            // Index 0 must be the new bank, so FindAll has to return the bank added by
            // AddBankAtFirst first.
            Assert.That(bankList[0].Id, Is.EqualTo(bankId));
            Assert.That(bankList[0].Name, Is.EqualTo("My bank1"));
            Assert.That(bankList[0].NumOfCells, Is.EqualTo(192));

            var infoList = InfoRepository.FindAll<BankInfo>();
            // Like the bank count, this count checks growth: one BankInfo row is added with the
            // bank.
            Assert.That(infoList.Count, Is.EqualTo(oldInfoCount + 1));
            // This test never sets BankId on info. The check expects the add to link the info row
            // to the bank.
            Assert.That(infoList[0].BankId, Is.EqualTo(bankId));
            Assert.That(infoList[0].Manufacture, Is.EqualTo("Sample Maker"));

            var alarmStandardsList = InfoRepository.FindAlarmStandards(bankId);
            // The bank is expected to have ten alarm standard rows stored for it.
            Assert.That(alarmStandardsList.Count, Is.EqualTo(10));

            var alarmStandards = new AlarmStandards();
            // Each row is fed to SetDbData to rebuild a single AlarmStandards object. Nothing is
            // asserted on the result.
            foreach (var item in alarmStandardsList)
            {
                alarmStandards.SetDbData(item);
            }
        }

        [Test]
        public void UpdateTest()
        {
            var InfoRepository = _repositoryContainer.InfoRepository;

            Guid DeviceId = Guid.Parse("00000002-0127-0000-0001-000000000000");
            Guid bankId = Guid.NewGuid();

            // The device and bank are built in memory only. Each Update call below writes the
            // fields that were changed on them just before it.
            var device = new DeviceInfo
            {
                Id = DeviceId,
                DeviceType = DeviceType.BMS,
                LinkInfo = "192.168.0.111:121",
                NumOfUnit = 23,
                NumOfCells = 192,
                LastMeasuringResistanceTime = DateTime.Now,
                BankId = bankId
            };

            InfoRepository.UpdateMeasuringResistanceTime(device);

            // State and period are set together before UpdatePeriod. The state is set again before
            // UpdateDisChargeMode, along with PeriodBeforeDis.
            device.DeviceState = Bms.Domain.DeviceState.DISCHARGE_MODE;
            device.Period = 720;
            InfoRepository.UpdatePeriod(device);
            device.DeviceNo = 123;
            InfoRepository.UpdateDeviceNo(device);
            device.DeviceType = DeviceType.FCU;
            device.LinkInfo = "192.168.0.333";
            InfoRepository.UpdateLinkInfo(device);
            device.PeriodBeforeDis = 720;
            device.DeviceState = Bms.Domain.DeviceState.DISCHARGE_MEASURING_RESISTANCE;
            InfoRepository.UpdateDisChargeMode(device);
            
            var info = new BankInfo
            {
                Manufacture = "Sample Maker",
                ManufactureDate = DateTime.Now
            };

            var bank = new Bank
            {
                Id = bankId,
                Name = "Test Bank1",
                NumOfCells = 192,
                DeviceInfo = device,
                BankInfo = info,
                AlarmStandards = CreateDefaultAlarmStandard()
            };

            // A new discharge id is assigned and written on its own through UpdateDischargeId.
            bank.DischargeId = Guid.NewGuid();
            InfoRepository.UpdateDischargeId(bank);

            var discharge = new DischargeInfo
            {
                Id = Guid.NewGuid(),
                BankId = bank.Id,
                StartTime = DateTime.Now,
                StartCurrent = 120.12,
                StartVoltage = 250.12
            };
            // The discharge record is added with only its start values. Its end time, current and
            // voltage are then set on the same object and written by UpdateDisChageEnd.
            InfoRepository.Add(discharge);

            discharge.EndTime = DateTime.Now;
            discharge.EndCurrent = 12.4;
            discharge.EndVoltage = 48.1;
            InfoRepository.UpdateDisChageEnd(discharge);

            var channdel = new UnitChannel
            {
                Id = Guid.NewGuid(),
                UnitNo = 100,
                NumOfChannel = 10
            };

            var list = new System.Collections.Generic.List<UnitChannel>();
            list.Add(channdel);

            var devChann = new DeviceChannel
            {
                Id = Guid.NewGuid()
            };
            // The device channel carries the unit channel in its UnitChannels collection, which is
            // what AddOrUpdateDeviceChannel receives.
            devChann.UnitChannels.Add(channdel);

            // The same device channel is written and then deleted again within the test.
            InfoRepository.AddOrUpdateDeviceChannel(devChann);
            InfoRepository.DeleteDeviceChannel(devChann);
        }
    }
}
