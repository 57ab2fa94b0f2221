using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Autofac;
using NUnit.Framework;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Dnp;
using Pelbenix.Linkers;
using Pelbenix.Module.LinkService.Dnpms;

namespace Pelbenix.Module.LinkService.Tests
{
    [TestFixture, NonParallelizable]
    public class DnpmsTests
    {
        /// <summary>DNP3 link frame from the device (control 0x44) to master 1, a CRC after the
        /// header and after every 16 user bytes.</summary>
        static byte[] Reply(ushort device, params byte[] user)
        {
            var frame = new List<byte> { 0x05, 0x64, (byte)(5 + user.Length), 0x44, 1, 0, (byte)device, (byte)(device >> 8) };
            frame.AddRange(BitConverter.GetBytes(DnpCrc.MakeCrc(frame.ToArray(), 0, 8)));
            for (var i = 0; i < user.Length; i += 16)
            {
                var block = user.Skip(i).Take(16).ToArray();
                frame.AddRange(block);
                frame.AddRange(BitConverter.GetBytes(DnpCrc.MakeCrc(block, 0, block.Length)));
            }
            return frame.ToArray();
        }

        /// <summary>Answers the master's class-0 read with cell 1 and 2 volts, total volts and
        /// ambient temperature (obj 30 var 4), and its measure command with an unsolicited
        /// resistance report (obj 30 var 3).</summary>
        static void PlayDevice(TcpListener listener, ushort address)
        {
            using (var client = listener.AcceptTcpClient())
            {
                var s = client.GetStream();
                var buf = new byte[1024];
                int n;
                while ((n = s.Read(buf, 0, buf.Length)) > 0)
                {
                    for (var i = 0; i + 12 < n; i++)
                    {
                        if (buf[i] != 0x05 || buf[i + 1] != 0x64) continue;
                        byte[] reply = null;
                        if (buf[i + 12] == 0x01)
                            reply = Reply(address, 0xC0, 0xC1, 0x81, 0, 0, 0x1E, 0x04, 0x00, 0, 3, 0x34, 0x08, 0x66, 0x08, 0x9A, 0x10, 0xEB, 0x00);
                        else if (buf[i + 12] == 0x11)
                            reply = Reply(address, 0xC0, 0xF1, 0x82, 0, 0, 0x1E, 0x03, 0x00, 0, 1, 0x39, 0x30, 0, 0, 0xA0, 0x5B, 0, 0);
                        if (reply != null) s.Write(reply, 0, reply.Length);
                    }
                }
            }
        }

        [Test]
        public void ServiceConnectsOutPollsAndStoresWhatTheDeviceAnswers()
        {
            var bankDb = Rig.NewBank(DeviceType.DnpLma, 2);
            var device = bankDb.DeviceInfo;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            device.LinkInfo = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            device.DeviceNo = 5;
            var devicePlay = new Thread(() => PlayDevice(listener, 5)) { IsBackground = true };
            devicePlay.Start();

            ServerContext.Instance.DeviceContainerWithRegisted.Add(device);
            var ioc = new ContainerBuilder();
            ioc.RegisterInstance(new LinkerContext()).As<ILinkerContext>();
            ioc.RegisterInstance(ServerContext.Instance);
            var service = new DnpmsProxyService(ioc.Build());
            service.Init();

            var cells = bankDb.Bank.CellList;
            Assert.IsTrue(SpinWait.SpinUntil(() =>
            {
                service.DoRun();
                Thread.Sleep(100);
                return cells.Count == 2 && cells[1].Resistance.Value > 0 && cells[1].Voltage.Value > 0;
            }, 10000), "voltages and resistances stored");

            Assert.AreEqual(MonitorState.Online, device.MonitorState);
            Assert.AreEqual(4.25, bankDb.BankDc.Voltage, 1e-9);
            Assert.AreEqual(23.5, bankDb.AmbientTemp.Value, 1e-9);
            Assert.AreEqual(2.1, cells[0].Voltage.Value, 1e-9);
            Assert.AreEqual(2.15, cells[1].Voltage.Value, 1e-9);
            Assert.AreEqual(12.345, cells[0].Resistance.Value, 1e-9);
            Assert.AreEqual(23.456, cells[1].Resistance.Value, 1e-9);
            Assert.AreEqual(DeviceState.NORMAL, device.DeviceState, "back from measuring after the result");
            service.Reset();
            listener.Stop();
        }
    }
}
