using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using NUnit.Framework;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Util;
using Pelbenix.Module.LinkService.Ipqms;
using Pelbenix.Module.LinkService.Ipqms.Model;

namespace Pelbenix.Module.LinkService.Tests
{
    [TestFixture, NonParallelizable]
    public class IpqmsTests
    {
        /// <summary>0xFD, "PQMS", length (protocol + payload), protocol, payload, CRC, 0xFB; escaped.</summary>
        static byte[] Frame(byte protocol, byte[] payload, bool badCrc = false)
        {
            var pdu = BitConverter.GetBytes(payload.Length + 1).Concat(new[] { protocol }).Concat(payload).ToArray();
            var crc = Crc16.MakeCRC(pdu);
            if (badCrc) crc[0] ^= 0x01;
            var raw = new byte[] { 0xFD }.Concat(Encoding.ASCII.GetBytes("PQMS")).Concat(pdu).Concat(crc).Concat(new byte[] { 0xFB }).ToArray();
            return SpecificEncoder.Encode(raw);
        }

        /// <summary>Cell frame: device no, relay 1, channel, charge type, dchg, V, R, T, time.</summary>
        static byte[] Cell(byte channel, ushort mv, uint mohm, short decidegree) =>
            new byte[] { 7, 0, 1, channel, 0, 0, 0 }.Concat(BitConverter.GetBytes(mv)).Concat(BitConverter.GetBytes(mohm))
                .Concat(BitConverter.GetBytes(decidegree)).Concat(DeviceTime.Parse(DateTime.Now).ToArray()).ToArray();

        [Test]
        public void CellFramesReachTheBoundBank_AndAFrameWithAWrongCrcIsDropped()
        {
            var bankDb = Rig.NewBank(DeviceType.IPQMS, 8);
            var device = bankDb.DeviceInfo;
            var service = new IpqmsLinkService(null);
            var context = Rig.Listen(out var port, l => service.BindLinker(l, device, new DeviceChannel(device.Id)));

            using (var client = new TcpClient("127.0.0.1", port))
            {
                var bytes = Frame(0x52, Cell(3, 2250, 512, 235))
                    .Concat(Frame(0x52, Cell(4, 2100, 500, 200), badCrc: true))
                    .Concat(Frame(0x52, Cell(5, 2300, 0x0100FB, -15))).ToArray();
                client.GetStream().Write(bytes, 0, bytes.Length);
                Rig.WaitFor(() => bankDb.Bank.CellList.Count >= 5 && bankDb.Bank.CellList[4].Voltage.Value > 0, "cell 5 stored");
                Assert.AreEqual(MonitorState.Online, device.MonitorState, "a bound device is online");
            }

            var cells = bankDb.Bank.CellList;
            Assert.AreEqual(2.25, cells[2].Voltage.Value, 1e-9);
            Assert.AreEqual(0.512, cells[2].Resistance.Value, 1e-9);
            Assert.AreEqual(23.5, cells[2].Temperature.Value, 1e-9);
            Assert.AreEqual(0, cells[3].Voltage.Value, "the frame with the wrong CRC is dropped");
            Assert.AreEqual(65.787, cells[4].Resistance.Value, 1e-9);
            Assert.AreEqual(-1.5, cells[4].Temperature.Value, 1e-9);
            context.Reset();
        }

        [Test]
        public void ARecordFrameWithAShortLastRecordKeepsTheLinkReading()
        {
            var bankDb = Rig.NewBank(DeviceType.IPQMS, 8);
            var device = bankDb.DeviceInfo;
            var service = new IpqmsLinkService(null);
            var context = Rig.Listen(out var port, l => service.BindLinker(l, device, new DeviceChannel(device.Id)));

            using (var client = new TcpClient("127.0.0.1", port))
            {
                // 17 header bytes, then a record that claims 3 cells but holds 1 (24 + 8 bytes)
                var record = new byte[17].Concat(new byte[] { 3, 0 }).Concat(DeviceTime.Parse(DateTime.Now).ToArray())
                    .Concat(new byte[16]).Concat(BitConverter.GetBytes((ushort)2000)).Concat(new byte[6]).ToArray();
                var bytes = Frame(0x55, record);
                client.GetStream().Write(bytes, 0, bytes.Length);
                System.Threading.Thread.Sleep(300);
                bytes = Frame(0x52, Cell(2, 2200, 400, 250));
                client.GetStream().Write(bytes, 0, bytes.Length);
                Rig.WaitFor(() => bankDb.Bank.CellList.Count >= 2 && bankDb.Bank.CellList[1].Voltage.Value > 0, "cell 2 stored after the record");
            }
            context.Reset();
        }
    }
}
