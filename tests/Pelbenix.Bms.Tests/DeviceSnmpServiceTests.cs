using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using NUnit.Framework;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;

namespace Pelbenix.Bms.Tests
{
    /// <summary>
    /// DeviceSnmpService against a small SNMP v1 agent on 127.0.0.1:161 (the port the service
    /// polls), playing a BDS_SNMP device whose values are all text.
    /// </summary>
    [TestFixture, NonParallelizable]
    public class DeviceSnmpServiceTests
    {
        private const string H = "1.3.6.1.4.1.33558.1";

        [SetUp]
        public void SetUp() => ServerContext.Instance.InitRepositoryContainer(new RecordingRepositories());

        [Test]
        public void PollingReadsBankAndCellValuesFromTheDevice()
        {
            using (var agent = new SnmpTestAgent())
            {
                agent.Values[H + ".2.4.1"] = "10";
                agent.Values[H + ".2.11.1.10"] = "58, 44, 100";
                agent.Values[H + ".2.11.2.10"] = "2.4, 1.8, 2.4, 3, 50";
                agent.Values[H + ".2.3"] = "w";
                agent.Values[H + ".4.21"] = "24-01-02 03:04:05";
                agent.Values[H + ".4.1.70"] = "52.5, 12.5, 0.3, 24.5";
                for (var i = 1; i <= 4; i++)
                {
                    agent.Values[$"{H}.4.1.{i}"] = $"2.2{i}, 2.1, 2{i}.0";
                }

                var db = BankDbTests.NewBankDb(DeviceType.BDS_SNMP);
                db.DeviceInfo.LinkInfo = "127.0.0.1";
                db.Bank.DeviceChannel = new DeviceChannel(db.DeviceInfo.Id, new List<UnitChannel> { new UnitChannel { UnitNo = 1, NumOfChannel = 4 } });
                ServerContext.Instance.BankDbContainer.AddBankWithDB(db);
                try
                {
                    var cells = db.Bank.CellList;
                    var watch = Stopwatch.StartNew();
                    while (!(cells.Count == 4 && cells[3].Voltage.Value == 2.24) && watch.Elapsed.TotalSeconds < 20)
                    {
                        Thread.Sleep(100);
                    }

                    Assert.That(cells.ConvertAll(c => c.Voltage.Value), Is.EqualTo(new[] { 2.21, 2.22, 2.23, 2.24 }));
                    Assert.That(cells.ConvertAll(c => c.Temperature.Value), Is.EqualTo(new[] { 21.0, 22.0, 23.0, 24.0 }));
                    Assert.That(new[] { db.BankDc.Voltage, db.BankDc.Current, db.AmbientTemp.Value }, Is.EqualTo(new[] { 52.5, 12.5, 24.5 }));
                    Assert.That(db.DeviceInfo.Period, Is.EqualTo(10));
                    Assert.That(db.DeviceInfo.MonitorState, Is.EqualTo(MonitorState.Online));
                    Assert.That(db.DeviceInfo.DeviceState, Is.EqualTo(DeviceState.NORMAL));
                    Assert.That(db.DeviceInfo.LastMeasuringResistanceTime, Is.EqualTo(new DateTime(2024, 1, 2, 3, 4, 5)));
                }
                finally
                {
                    ServerContext.Instance.BankDbContainer.TryRemove(db.Id, out _);
                }
            }
        }

        [Test]
        public void CommandsGoOutAsSnmpSet()
        {
            using (var agent = new SnmpTestAgent())
            {
                var device = new DeviceInfo { DeviceType = DeviceType.BDS_SNMP, LinkInfo = "127.0.0.1", MonitorState = MonitorState.Online };
                Assert.That(DeviceSnmpService.SetPeriod(device, 30), Is.EqualTo("30"));
                Assert.That(agent.Values[H + ".2.4.1"], Is.EqualTo("30"));
                // An unknown OID is answered with noSuchName, which the service reports as null.
                Assert.That(DeviceSnmpService.GetBankData(device), Is.Null);
            }
        }
    }
}
