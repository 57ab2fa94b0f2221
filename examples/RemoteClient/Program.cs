using System;
using System.Linq;
using System.Net;
using System.Threading;
using Pelbenix.Bms.ViewLayer;
using Pelbenix.Linkers;
using Pelbenix.Module.RemoteService.Protobuf.Client;

namespace RemoteClient
{
    /// <summary>
    /// Connects to a running server (TCP 9001), loads its site/bank tree and prints each bank's
    /// DC values and cell list as they arrive.
    /// Usage: mono RemoteClient.exe [server address, default 127.0.0.1] [seconds to run, default until Enter]
    /// </summary>
    internal static class Program
    {
        private static readonly object Out = new object();

        private static int Main(string[] args)
        {
            var address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
            var seconds = args.Length > 1 ? int.Parse(args[1]) : 0;

            var manager = new RemoteContextManager(LinkerContext.Default);
            var remote = manager.RegistNewRemote("server", address);
            remote.SiteListAdded += (context, sites) =>
            {
                foreach (var site in sites) Print($"site  {site.Name} ({site.Id})");
            };
            remote.BankViewListAdded += (context, banks) =>
            {
                foreach (var bank in banks)
                {
                    Print($"bank  {bank.Name} ({bank.Id}), {bank.NumOfCells} cells, site {context.SiteNameById(bank.SiteId)}");
                    bank.UpdateBankDc += (view, dc) =>
                        Print($"[{view.Name}] DC {dc.Time:HH:mm:ss}  voltage {dc.Voltage:0.###} V  current {dc.Current:0.###} A  ripple {dc.Ripple:0.###}");
                    bank.UpdateCellList += (view, cells) =>
                        Print($"[{view.Name}] {cells.Count} cells\n" + string.Join("\n", cells.Select(c =>
                            $"  cell {c.CellNo,3}  {c.Voltage.Value,7:0.000} V  {c.Temperature.Value,6:0.0} C  resistance {c.Resistance.Value:0.000}")));
                    // As a screen showing the bank does: ask for its DC list and cell list in real time.
                    context.RemoteBankScheduleItemDic[bank.Id].WatchingBankAtRealTime = true;
                }
            };
            remote.Proxy.Connected += (sender, e) => Print($"connected to {remote.IpAddress}");

            Print($"connecting to {address}:9001 ...");
            remote.Proxy.Connect();
            manager.ScheduleMode = RemoteScheduleMode.BatteryView;
            new Thread(manager.RunSchedule) { IsBackground = true }.Start();

            if (seconds > 0) Thread.Sleep(seconds * 1000);
            else Console.ReadLine();

            manager.StopSchedule();
            manager.RemoveRemote(remote);
            return 0;
        }

        private static void Print(string line)
        {
            lock (Out) Console.WriteLine(line);
        }
    }
}
