using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NUnit.Framework;
using Pelbenix.Bms.AlarmService;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Bms.Util;
using Pelbenix.Bms.ViewLayer;
using Pelbenix.Module.DataService.MariadbMybatis;
using static Pelbenix.Module.RemoteService.Tests.RemoteServer;

namespace Pelbenix.Module.RemoteService.Tests
{
    /// <summary>Jobs that store, over the data service's repositories on MariaDB.</summary>
    public class StoredJobTests
    {
        private static RepositoryContainer _repo;

        [OneTimeSetUp]
        public void UseDatabase()
        {
            if (_repo != null) return;
            _repo = new RepositoryContainer();
            ServerContext.Instance.InitRepositoryContainer(_repo);
            _repo.InfoRepository.Add(SiteA);
            _repo.InfoRepository.AddBankAtFirst(BankDb.Bank);
        }

        [Test]
        public void BankSettingsChangeTheBankAndAreStored()
        {
            var periods = new List<int>();
            Server.ChangePeriodByBankId += (id, period) => { if (id == BankDb.Id) lock (periods) periods.Add(period); };

            // Ambient-temperature standard: its setter writes no Modbus reference (the DC and cell ones need the server's ModbusService).
            Client.Proxy.RequestSetAmbientTempAlarmStandards(BankDb.Id, new HighLowAlarmStandard { IsEnable = true, HighOverLimit = 40 });
            Client.Proxy.RequestSetBankInfo(BankDb.Id, new BankInfo { Capacity = 150, Memo = "new info" });
            Client.Proxy.RequestSetDevicePeriod(BankDb.Id, 30);
            Client.Proxy.RequestSetDeviceLinkInfo(BankDb.Id, new DeviceInfo { DeviceType = DeviceType.BQMS, LinkInfo = "127.0.0.1:7002" });
            Client.Proxy.ReqeustUpdateCellMemo(BankDb.Id, 2, "replaced");
            var replies = Call(cb => Client.Proxy.ReqeustUpdateAmbientTempCellNumber(BankDb.Id, 3, cb));

            Assert.AreEqual(ResponseState.SUCCESS, State(replies));
            Assert.AreEqual(3, BankDb.BankInfo.AmbientTempCellNumber);
            WaitFor(() => BankDb.BankInfo.Memo == "new info" && BankDb.DeviceInfo.Period == 30 && periods.Contains(30), "info and period");
            Assert.AreEqual("127.0.0.1:7002", BankDb.DeviceInfo.LinkInfo);
            WaitFor(() => Client.BankViewDic[BankDb.Id].AlarmStandards.AmbientTemperature.HighOverLimit == 40, "new standard back on the client");
            Assert.IsTrue(_repo.InfoRepository.FindAlarmStandards(BankDb.Id).Any(), "standard stored");
            Assert.AreEqual("replaced", BankDb.Bank.CellInfoList.Single(c => c.CellNumber == 2).Memo);
            Assert.AreEqual("replaced", _repo.InfoRepository.FindAll<CellInfo>().Single(c => c.BankId == BankDb.Id && c.CellNumber == 2).Memo);

            // No ambient-temperature cell: null goes out as an empty number.
            replies = Call(cb => Client.Proxy.ReqeustUpdateAmbientTempCellNumber(BankDb.Id, null, cb));
            Assert.AreEqual(ResponseState.SUCCESS, State(replies));
            Assert.AreEqual(0, BankDb.BankInfo.AmbientTempCellNumber);
        }

        [Test]
        public void CurrentAlarmIsPushedDeletedAndKeptInHistory()
        {
            // The alarm push as the server owner wires it: every updated alarm is published.
            AlarmObserver.AlarmItemHandler publish = (o, item) => Server.Publish(ProtoPack.AlarmNotifyCatePack(item.TargetId, item));
            AlarmItem pushed = null;
            var got = new ManualResetEventSlim();
            AlarmObserverView.Instance.UpdatedAlarmItem += (o, proxyId, item) =>
            {
                if (proxyId == Client.Id && item.TargetId == BankDb.Id) { pushed = item; got.Set(); }
            };
            AlarmObserver.Instance.UpdatedAlarmItem += publish;
            try
            {
                var high = new BankDc { Voltage = 2.9, VoltState = HighLowState.HIGH_OVER, Time = DateTime.Now };
                AlarmObserver.Instance.OnChangeBankDcState(BankDb, new BankDc(), high);
                Assert.IsTrue(got.Wait(5000), "alarm pushed to the client");
            }
            finally
            {
                AlarmObserver.Instance.UpdatedAlarmItem -= publish;
            }

            var replies = Call(cb => Client.Proxy.RequestBankAlarmList(BankDb.Id, cb));
            Assert.AreEqual(PackMsg.RESP_ALARM_LIST_OF_BANK, replies[0].Msg);
            Assert.IsTrue(((List<AlarmItem>)replies[0].Value).Any(a => a.Id == pushed.Id));

            replies = Call(cb => Client.Proxy.RequestBankAlarmHistoryData(BankDb.Id, cb));
            Assert.IsTrue(((List<AlarmItem>)replies[0].Value).Any(a => a.Id == pushed.Id), "bank alarm history");
            replies = Call(cb => Client.Proxy.RequestAlarmHistoryData(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), cb));
            Assert.IsTrue(((List<AlarmItem>)replies[0].Value).Any(a => a.Id == pushed.Id), "alarm history by period");

            replies = Call(cb => Client.Proxy.RequestBankAlarmDelete(BankDb.Id, 0, pushed.Id, cb));
            Assert.AreEqual(ResponseState.SUCCESS, State(replies));
            Assert.IsFalse(AlarmObserver.Instance.BankAlarmDb.Items.ContainsKey(pushed.Id));
        }

        [Test]
        public void SiteAndBankAddAndDelete()
        {
            var site = new Site { Id = Guid.NewGuid(), Name = "site B" };
            Assert.AreEqual(ResponseState.SUCCESS, State(Call(cb => Client.Proxy.RequestAddNewSite(site, cb))));
            var bank = NewBank(site.Id, "bank B", 2);
            bank.DeviceInfo.LinkInfo = "127.0.0.1:7003";
            bank.DeviceChannel = new DeviceChannel();
            Assert.AreEqual(ResponseState.SUCCESS, State(Call(cb => Client.Proxy.RequestAddNewBank(bank, cb))));
            WaitFor(() => Client.SiteViewDic.ContainsKey(site.Id) && Client.BankViewDic.Values.Any(v => v.Name == "bank B"), "new site and bank on the client");

            var added = ServerContext.Instance.BankDbContainer.ToBankArrayInSite(site.Id).Single();
            Assert.AreEqual(ResponseState.SUCCESS, State(Call(cb => Client.Proxy.RequestDeleteBank(added, cb))));
            Assert.AreEqual(ResponseState.SUCCESS, State(Call(cb => Client.Proxy.RequestDelteSite(site, cb))));
            WaitFor(() => !Client.SiteViewDic.ContainsKey(site.Id) && !Client.BankViewDic.ContainsKey(added.Id), "site and bank gone on the client");
            Assert.IsFalse(ServerContext.Instance.BankDbContainer.TryGetBank(added.Id, out _));
        }

        [Test]
        public void UsersSignInChangePasswordAndManage()
        {
            var idName = "op" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var user = new User { IdName = idName, Name = "Operator", Password = AES.Encrypt("old") };
            Assert.AreEqual(ResponseState.SUCCESS, State(Call(cb => Client.Proxy.RequestAddUser(user, cb))));
            Assert.AreEqual(ResponseState.EXISTS, State(Call(cb => Client.Proxy.RequestAddUser(user, cb))), "existing id refused");

            var found = (IList<User>)Call(cb => Client.Proxy.RequestSignIn(idName, cb))[0].Value;
            var stored = found.Single();

            Assert.AreEqual(ResponseState.NOT_MATCHING, State(Call(cb => Client.Proxy.RequestChagePassword(stored.Id, "wrong", "new", cb))));
            Assert.AreEqual(ResponseState.SUCCESS, State(Call(cb => Client.Proxy.RequestChagePassword(stored.Id, "old", "new", cb))));
            Assert.AreEqual(AES.Encrypt("new"), _repo.InfoRepository.SelectById(stored.Id).Password);

            stored.Name = "Night operator";
            Assert.AreEqual(ResponseState.SUCCESS, State(Call(cb => Client.Proxy.RequestUpdateUser(stored, cb))));
            var all = (IList<User>)Call(cb => Client.Proxy.RequestSelectAllUser(cb))[0].Value;
            Assert.AreEqual("Night operator", all.Single(u => u.Id == stored.Id).Name);

            Assert.AreEqual(ResponseState.SUCCESS, State(Call(cb => Client.Proxy.RequestDeleteUser(stored.Id, cb))));
            Assert.IsEmpty(_repo.InfoRepository.GetUser(idName));
        }

        [Test]
        public void ExternalSettingsReplaceAndList()
        {
            var settings = new List<ExternalSetting> { new ExternalSetting { BankId = BankDb.Id } };
            Assert.AreEqual(ResponseState.SUCCESS, State(Call(cb => Client.Proxy.RequestAddExternalSetting(BankDb.Id, settings, cb))));
            var replies = Call(cb => Client.Proxy.RequestListExternalSetting(BankDb.Id, cb));
            Assert.AreEqual(PackMsg.RESP_ListExternalSetting, replies[0].Msg);
            Assert.AreEqual(1, ((IList<ExternalSetting>)replies[0].Value).Count);
        }
    }
}
