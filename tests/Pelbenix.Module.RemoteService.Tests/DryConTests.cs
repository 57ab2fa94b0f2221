using NUnit.Framework;
using static Pelbenix.Module.RemoteService.Tests.RemoteServer;

namespace Pelbenix.Module.RemoteService.Tests
{
    public class DryConTests
    {
        [Test]
        public void DryContactStateReachesTheBankView()
        {
            BankDb.Bank.DryIo.DryIn = 5;
            WaitFor(() => Client.BankViewDic[BankDb.Id].DryIo?.DryIn == 5, "dry contact state");
        }
    }
}
