using System;
using System.Linq;
using System.Net.Sockets;
using NUnit.Framework;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Util;
using Pelbenix.Module.LinkService.Bds;
using Pelbenix.Module.LinkService.Bds.Model;
using Pelbenix.Module.LinkService.Bds.Proxy;

namespace Pelbenix.Module.LinkService.Tests
{
    [TestFixture, NonParallelizable]
    public class BdsTests
    {
        /// <summary>0xFD, serial, sender, receiver, size, protocol, data, 0xFB; escaped by the BDS encoder.</summary>
        static byte[] Frame(byte protocol, byte[] data, byte size)
        {
            var raw = new byte[] { 0xFD, 0x34, 0x12, 1, 0, size, protocol }.Concat(data).Concat(new byte[] { 0xFB }).ToArray();
            return SpecificEncoder.Encode(raw);
        }

        static byte[] Frame(byte protocol, byte[] data) => Frame(protocol, data, (byte)data.Length);

        static byte[] Time => DeviceTime.Parse(DateTime.Now).ToArray();

        [Test]
        public void DcAndCellFramesReachTheBoundBank_AlsoAfterABadFrame()
        {
            var bankDb = Rig.NewBank(DeviceType.UNKNOWN, 24);
            var device = bankDb.DeviceInfo;
            var service = new BdsLinkService(null, new BdsProxyProcessor(), new BdsProxyContainer());
            var context = Rig.Listen(out var port, l => service.BindLinker(l, device, new DeviceChannel(device.Id)));

            using (var client = new TcpClient("127.0.0.1", port))
            {
                var s = client.GetStream();
                // DcV2: state Run, 2 skipped, period 60, 53.7 V, -2.5 A (0xFFE7, 0xFF goes escaped), time
                var dc = new byte[] { 3, 0, 0, 60, 0, 0x19, 0x02, 0xE7, 0xFF }.Concat(Time).ToArray();
                // a DcV3 frame whose size byte leaves 3 data bytes: reading it fails
                var bad = Frame(0x31, new byte[] { 3, 0, 0 });
                var bytes = Frame(0x21, dc).Concat(bad).ToArray();
                s.Write(bytes, 0, bytes.Length);
                Rig.WaitFor(() => bankDb.BankDc.Voltage > 0, "DC stored");

                // CellImpV3 in the next read: state Run, skip, sub-unit 2, period 60, 2.137 V,
                // 123456 (1.235 mOhm), 0x5F = 27.5 C
                var cell = Frame(0x32, new byte[] { 3, 0, 2, 60, 0, 0x59, 0x08, 0x40, 0xE2, 0x01, 0x5F }.Concat(Time).ToArray());
                System.Threading.Thread.Sleep(200);
                s.Write(cell, 0, cell.Length);
                Rig.WaitFor(() => bankDb.Bank.CellList.Count >= 2 && bankDb.Bank.CellList[1].Voltage.Value > 0, "cell 2 stored after the bad frame");
            }

            Assert.AreEqual(53.7, bankDb.BankDc.Voltage, 1e-9);
            Assert.AreEqual(-2.5, bankDb.BankDc.Current, 1e-9);
            var c2 = bankDb.Bank.CellList[1];
            Assert.AreEqual(2.14, c2.Voltage.Value, 1e-9);
            Assert.AreEqual(1.235, c2.Resistance.Value, 1e-9);
            Assert.AreEqual(27.5, c2.Temperature.Value, 1e-9);
            Assert.AreEqual(DeviceType.BDS_PRO, device.DeviceType, "the DcV2 frame sets the BDS type");
            Assert.AreEqual(DeviceState.NORMAL, device.DeviceState);
            Assert.AreEqual(60, device.Period);
            context.Reset();
        }

        [Test]
        public void StartMeasuringOfAnIcomDeviceSendsTheCellBankCommands()
        {
            var bankDb = Rig.NewBank(DeviceType.BDS_ICOM, 24);
            var device = bankDb.DeviceInfo;
            device.DeviceNo = 0x01FB;
            var service = new BdsLinkService(null, new BdsProxyProcessor(), new BdsProxyContainer());
            var context = Rig.Listen(out var port, l => service.BindLinker(l, device, new DeviceChannel(device.Id)));

            using (var client = new TcpClient("127.0.0.1", port))
            {
                Rig.WaitFor(() => device.MonitorState == MonitorState.Online, "bound");
                Assert.IsTrue(service.RequestStartMeasuring(device.Id));
                var s = client.GetStream();
                s.ReadTimeout = 5000;
                var got = new byte[10];
                for (var n = 0; n < got.Length;) n += s.Read(got, n, got.Length - n);
                // 0xF2, then the framed start with the device number 0x01FB escaped (F0 7B)
                Assert.AreEqual(new byte[] { 0xF2, 0xFD, 0xF0, 0x7B, 0x01, 0x00, 0x01, 0x01, 0xA2, 0xFB }, got);

            }
            context.Reset();
        }
    }
}
