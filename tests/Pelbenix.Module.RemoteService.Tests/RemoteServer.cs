using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using NUnit.Framework;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Linkers;
using Pelbenix.Module.RemoteService.Protobuf.Client;
using Pelbenix.Module.RemoteService.Protobuf.Server;

namespace Pelbenix.Module.RemoteService.Tests
{
    /// <summary>
    /// One server (ResponseLinkService behind a listener on 127.0.0.1:9001, the port the client
    /// always dials) over a ServerContext holding one site and one bank, and one client
    /// (RemoteContextManager.RegistNewRemote + RemoteProxy.Connect) that has loaded the tree.
    /// </summary>
    [SetUpFixture]
    public class RemoteServer
    {
        public static ResponseLinkService Server;
        public static RemoteContextManager Manager;
        public static RemoteContext Client;
        public static Site SiteA;
        public static BankDb BankDb;
        private static ListenManager _listen;

        [OneTimeSetUp]
        public void Start()
        {
            var context = ServerContext.Instance;
            context.Reset();
            SiteA = new Site { Id = Guid.NewGuid(), Name = "site A" };
            context.BankDbContainer.SiteDic[SiteA.Id] = SiteA;
            context.BankDbContainer.InitBank(NewBank(SiteA.Id, "bank 1", 4));
            context.BankDbContainer.TryGetBankDb(context.BankDbContainer.ToBankArray()[0].Id, out BankDb);

            var linkers = new LinkerContext();
            linkers.RegistApp("Tcp9001", "b=tcp://127.0.0.1:9001");
            Server = new ResponseLinkService(null);
            _listen = linkers.GetListenManager("RemoteLinker");
            _listen.LinkCompleted += Server.Add;
            _listen.AddLink(linkers.CreateLinker("Tcp9001"));
            _listen.StartLink();

            Manager = new RemoteContextManager(linkers);
            Client = Manager.RegistNewRemote("test server", IPAddress.Loopback);
            var loaded = new ManualResetEventSlim();
            Client.BankViewListAdded += (c, list) => loaded.Set();
            Client.Proxy.Connect();
            Assert.IsTrue(loaded.Wait(10000), "tree loaded");

            // The screen showing the bank: the scheduler polls it in real time.
            Manager.ScheduleMode = RemoteScheduleMode.BatteryView;
            Client.RemoteBankScheduleItemDic[BankDb.Id].WatchingBankAtRealTime = true;
            new Thread(Manager.RunSchedule) { IsBackground = true }.Start();
        }

        [OneTimeTearDown]
        public void Stop()
        {
            Manager.StopSchedule();
            Manager.RemoveRemote(Client);
            _listen.Dispose();
        }

        public static Bank NewBank(Guid siteId, string name, int cells)
        {
            var now = DateTime.Now;
            var bank = new Bank
            {
                Id = Guid.NewGuid(),
                Name = name,
                SiteId = siteId,
                BankInfo = new BankInfo { BatteryVoltage = 2.0, Capacity = 100.0 },
                DeviceInfo = new DeviceInfo { Id = Guid.NewGuid(), LinkInfo = "127.0.0.1:7001", DeviceType = DeviceType.BQMS, Period = 1 },
                AlarmStandards = new AlarmStandards
                {
                    DcVoltage = new HighLowAlarmStandard { IsEnable = true, HighOverLimit = 2.5, LowOverLimit = 1.4, Time = now },
                    DcCurrent = new HighLowAlarmStandard { Time = now },
                    Charge = new DetectStandard { Time = now },
                    Discharge = new DetectStandard { Time = now },
                    CellVoltage = new HighLowAlarmStandard { Time = now },
                    CellTemperature = new HighLowAlarmStandard { Time = now },
                    CellResistance = new ResistanceAlarmStandard { Time = now },
                    AmbientTemperature = new HighLowAlarmStandard { Time = now },
                    CellSiemens = new SiemensAlarmStandard { Time = now },
                    NeedEqualizingCharge = new LowAlarmStandard { Time = now },
                },
                DryIo = new DryIo(),
                CellList = Enumerable.Range(1, cells).Select(i => new Cell
                {
                    CellNo = i,
                    Voltage = new Voltage { Value = 2 + i / 100f, Time = now },
                    Resistance = new Resistance { Value = i / 1000f, Time = now },
                    Temperature = new Temperature { Value = 20 + i, Time = now },
                }).ToList(),
            };
            bank.NumOfCells = cells;
            return bank;
        }

        /// <summary>Sends a request with a callback and returns every PackActionData up to the ack.</summary>
        public static List<PackActionData> Call(Action<Action<IRemoteProxy, PackActionData>> request)
        {
            var got = new List<PackActionData>();
            var acked = new ManualResetEventSlim();
            request((proxy, data) =>
            {
                lock (got) got.Add(data);
                if (data.Type == PackType.PackResponseAck) acked.Set();
            });
            Assert.IsTrue(acked.Wait(5000), "ack received");
            lock (got) return got.ToList();
        }

        public static ResponseState State(List<PackActionData> replies) =>
            ((PackResponseAck)replies.Last().Value).State;

        public static void WaitFor(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 5000) Assert.Fail("timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }
    }
}
