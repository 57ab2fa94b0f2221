using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NUnit.Framework;
using Pelbenix.Bms.AlarmService.Mail;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using static Pelbenix.Module.RemoteService.Tests.RemoteServer;

namespace Pelbenix.Module.RemoteService.Tests
{
    public class SystemTests
    {
        [Test]
        public void BankRenameReachesTheClientThroughTheSystemLog()
        {
            Client.Proxy.RequestSetBankName(BankDb.Id, "renamed bank");
            WaitFor(() => BankDb.Name == "renamed bank", "server bank renamed");
            WaitFor(() => Client.BankViewDic[BankDb.Id].Name == "renamed bank", "client view renamed");

            // A site added and deleted in one batch of the log does not stay on the client.
            var site = new Site { Id = Guid.NewGuid(), Name = "short-lived site" };
            var before = Client.LastTimestampOfSysLogOfBank;
            Client.Proxy.RequestAddNewSite(site, (p, d) => { });
            Client.Proxy.RequestDelteSite(site, (p, d) => { });
            WaitFor(() => Client.LastTimestampOfSysLogOfBank > before, "log read");
            Thread.Sleep(500);
            Assert.IsFalse(Client.SiteViewDic.ContainsKey(site.Id), "deleted site");
        }

        [Test]
        public void ReleasedProxyIsNotConnectedAndConnectsNoMore()
        {
            var other = Manager.RegistNewRemote("released", System.Net.IPAddress.Loopback);
            other.Proxy.Connect();
            WaitFor(() => other.Proxy.IsConnected, "connected");
            other.Proxy.Release();
            Assert.IsFalse(other.Proxy.IsConnected);
            Assert.DoesNotThrow(other.Proxy.Connect);
            Manager.RemoveRemote(other);
        }

        [Test]
        public void DeviceListsOidListAndEmailSettings()
        {
            var replies = Call(cb => Client.Proxy.RequestSnmpOidList(cb));
            Assert.AreEqual(PackMsg.RESP_OID_LIST, replies[0].Msg);
            Assert.AreEqual(BankDb.Id, ((List<Bank>)replies[0].Value).Single().Id);

            replies = Call(cb => Client.Proxy.RequestSystemDevicesRegisted(cb));
            Assert.AreEqual(ResponseState.EMPTY, State(replies));

            var mail = new EmailProperty { HostName = "127.0.0.1", Port = 2525, SendAddress = "bms@example.com", RecvAddress = "ops@example.com" };
            Client.Proxy.RequestSetEmailInfo(mail);
            replies = Call(cb => Client.Proxy.RequestGetEmailInfo(cb));
            Assert.AreEqual(PackMsg.RESP_EMAIL_INFO, replies[0].Msg);
            Assert.AreEqual("ops@example.com", ((EmailProperty)replies[0].Value).RecvAddress);
        }
    }
}
