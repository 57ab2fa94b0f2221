using System.Collections.Generic;
using System.Linq;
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
