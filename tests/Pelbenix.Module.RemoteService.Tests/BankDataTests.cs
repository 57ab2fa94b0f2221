using System;
using NUnit.Framework;
using Pelbenix.Bms.Domain;
using static Pelbenix.Module.RemoteService.Tests.RemoteServer;

namespace Pelbenix.Module.RemoteService.Tests
{
    public class BankDataTests
    {
        [Test]
        public void TreeLoadsAndSchedulerBringsLiveBankDataIntoBankView()
        {
            Assert.AreEqual("site A", Client.SiteViewDic[SiteA.Id].Name);
            var view = Client.BankViewDic[BankDb.Id];
            Assert.AreEqual(SiteA.Id, view.SiteId);
            Assert.AreEqual(4, view.NumOfCells);

            // Changes made on the server after the tree load reach the view through the polls.
            var bank = BankDb.Bank;
            var later = DateTime.Now.AddSeconds(2);
            bank.BankDc = new BankDc { Voltage = 53.1, Current = -1.5, Time = later };
            bank.AmbientTemp = new AmbientTemp { Value = 24.5, Time = later };
            bank.CellList[2].Voltage.Value = 2.345;
            bank.BankInfo.Memo = "changed";
            bank.BankInfo.UpdateTime();
            bank.AlarmStandards.DcVoltage = new HighLowAlarmStandard { IsEnable = true, HighOverLimit = 2.7, Time = later };
            bank.AlarmSummary.DcVoltage = new HighLowAlarmSummary { NumOfHighOver = 1, Time = later };
            bank.CellStatistic.CellVolt = new Statistic { High = 2.345, HighNo = 3, Time = later };

            WaitFor(() => view.BankDc.Voltage == 53.1 && view.BankDc.Current == -1.5, "DC values");
            WaitFor(() => view.AmbientTemp.Value == 24.5, "ambient temperature");
            WaitFor(() => view.CellList?.Count == 4 && Math.Abs(view.CellList[2].Voltage.Value - 2.345) < 1e-6, "cell list");
            WaitFor(() => view.BankInfo.Memo == "changed", "bank info");
            WaitFor(() => view.AlarmStandards.DcVoltage.HighOverLimit == 2.7, "alarm standard");
            WaitFor(() => view.AlarmSummary.DcVoltage.NumOfHighOver == 1, "alarm summary");
            WaitFor(() => view.CellStatistic.CellVolt.HighNo == 3, "cell statistic");
        }
    }
}
