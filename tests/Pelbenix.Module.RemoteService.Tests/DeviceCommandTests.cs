using System;
using System.Collections.Concurrent;
using System.Linq;
using NUnit.Framework;
using Pelbenix.Bms.Remote;
using static Pelbenix.Module.RemoteService.Tests.RemoteServer;

namespace Pelbenix.Module.RemoteService.Tests
{
    public class DeviceCommandTests
    {
        [Test]
        public void CommandsRaiseServerEventsWithTheBankId()
        {
            var raised = new ConcurrentQueue<string>();
            Server.RequestMeasuringResistanceByBankId += id => raised.Enqueue("measure " + id);
            Server.RequestStopMeasuringByBankId += id => raised.Enqueue("stop " + id);
            Server.RequestResetByBankId += id => raised.Enqueue("reset " + id);
            Server.RequestRecordDataByBankId += id => raised.Enqueue("record " + id);

            Client.Proxy.RequestMeasuringCellResistanceOfBank(BankDb.Id);
            Client.Proxy.RequestStopMeasuringOfBank(BankDb.Id);
            Client.Proxy.RequestReset(BankDb.Id);
            var replies = Call(cb => Client.Proxy.RequestRecordData(BankDb.Id, cb));

            Assert.AreEqual(PackMsg.RESP_RecordData, replies[0].Msg);
            Assert.AreEqual(ResponseState.SUCCESS, State(replies));
            // The server re-arms the read before servicing, so packs of successive reads may be serviced concurrently.
            CollectionAssert.AreEquivalent(new[] { "measure", "stop", "reset", "record" }.Select(s => s + " " + BankDb.Id), raised.ToArray());
        }
    }
}
