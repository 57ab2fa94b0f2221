using System;
using System.Collections.Concurrent;
using System.Linq;
using Autofac;
using NUnit.Framework;
using Pelbenix.Bms.Domain;
using Pelbenix.Can;
using Pelbenix.Linkers;
using Pelbenix.Module.LinkService.Bqms;
using Pelbenix.Module.LinkService.Bqms.Emulator;
using Pelbenix.Module.LinkService.Bqms.Model;
using Pelbenix.Module.LinkService.Bqms.Proxy;

namespace Pelbenix.Module.LinkService.Tests
{
    [TestFixture, NonParallelizable]
    public class BqmsTests
    {
        /// <summary>Device side: records what the server sends, then lets the emulator act on it.</summary>
        class Recorder : IBqmsProcessor
        {
            public readonly ConcurrentQueue<CanBuffer> Received = new ConcurrentQueue<CanBuffer>();
            public IBqmsProcessor Next;

            public void DoProcess(ILinker linker, CanBuffer[] canBuffers)
            {
                foreach (var b in canBuffers) Received.Enqueue(new CanBuffer(b.Buffer.Skip(b.Offset).Take(CanBuffer.Size).ToArray()));
                Next.DoProcess(linker, canBuffers);
            }
        }

        static CanBuffer Can(int id, params byte[] data)
        {
            var buffer = new CanBuffer { CanID = id };
            for (var i = 0; i < data.Length; i++) buffer[i] = data[i];
            return buffer;
        }

        [Test]
        public void EmulatedDeviceFramesReachTheProxyEventsAndRequestsGoOutAsCanFrames()
        {
            var bankDb = Rig.NewBank(DeviceType.BQMS, 8);
            var device = bankDb.DeviceInfo;
            device.NumOfUnit = 2;
            IBqmsLinkService service = null;
            var proxies = new BqmsProxyContainer();
            var proxy = new BqmsProxy(device);
            proxies.Add(proxy);
            // bound as BqmsProxyService.BindLinker binds an accepted device
            var context = Rig.Listen(out _, l => { proxy.BindLinker(l); proxy.BindSender(service.Sender); service.Add(l); });
            var ioc = new ContainerBuilder();
            ioc.RegisterInstance(context).As<ILinkerContext>();
            var container = ioc.Build();
            service = new BqmsLinkService(container, new BqmsProxyProcessor(container, proxies), "");

            StringVc? stringVc = null;
            proxy.StringVcChanged += (p, vc, changed) => stringVc = vc;

            // the project's emulator plays the device on a client linker
            var emulator = new BqmsEmulator(container);
            emulator.Data.StringVc = new StringVc { Current = -10.5, Voltage = 53.7, AmbientTemp = 25 };
            var recorder = new Recorder { Next = new BqmsEmulateProcessor(emulator) };
            var deviceService = new BqmsLinkService(container, recorder, "");
            var deviceLinker = context.CreateLinker("Cli");
            Assert.IsTrue(deviceLinker.Link());
            emulator.BindSender(deviceService.Sender);
            emulator.BindLinker(deviceLinker);
            deviceService.Add(deviceLinker);

            Rig.WaitFor(() => stringVc.HasValue, "string DC from the emulator");
            Assert.AreEqual(53.7, stringVc.Value.Voltage, 1e-9);
            Assert.AreEqual(-10.5, stringVc.Value.Current, 1e-9);
            Assert.AreEqual(25, stringVc.Value.AmbientTemp, 1e-9);
            Assert.AreEqual(MonitorState.Online, device.MonitorState);

            proxy.RequestGetIdInfo();
            proxy.RequestCellVoltPhase(1);
            Rig.WaitFor(() => recorder.Received.Count >= 2, "requests at the device");
            var requests = recorder.Received.ToArray();
            Assert.AreEqual(0x111000, requests[0].CanID, "GET_CHANNEL");
            Assert.AreEqual(0x113001, requests[1].CanID, "volt phase read request of module 1");
            Assert.AreEqual(CocFlag.REQUEST, requests[1][0]);

            // module 1 answers: 4 channels, cell voltages (mV), temperatures (0.1 C, 0x7FFF none),
            // resistance of channel 2 (uint24 / 1000) with correction (int16 / 100)
            var send = deviceService.Sender;
            send.Send(deviceLinker, Can(0x11001, 4));
            send.Send(deviceLinker, Can(0x1001, 0xE5, 0x0C, 0xE6, 0x0C, 0xE7, 0x0C, 0xE8, 0x0C));
            send.Send(deviceLinker, Can(0x2001, 0xFA, 0x00, 0xFF, 0x00, 0x04, 0x01, 0xFF, 0x7F));
            send.Send(deviceLinker, Can(0x3001, 2, 0xD2, 0x04, 0x00, 0x96, 0x00));

            var module = proxy.GetCellModule(1);
            Rig.WaitFor(() => module.Resistance[1].Value > 0, "resistance of module 1 channel 2");
            Assert.AreEqual(4, module.Channel);
            Assert.AreEqual(new[] { 3.301, 3.302, 3.303, 3.304 }, module.Voltages);
            Assert.AreEqual(new[] { 25.0, 25.5, 26.0, -20.0 }, module.Temperatures);
            Assert.AreEqual(1.234, module.Resistance[1].Value, 1e-9);
            Assert.AreEqual(1.5, module.Resistance[1].Correction, 1e-9);

            // dead bands go out in hundredths for the cells: 0.29 V is 29, not 28
            proxy.RequestDeadBand(1, 0.5, 1.0, 0.5, 1.0, 0.29, 0.57);
            Rig.WaitFor(() => recorder.Received.Count >= 3, "dead band at the device");
            var deadBand = recorder.Received.ToArray()[2];
            Assert.AreEqual(new byte[] { 29, 57 }, new[] { deadBand[5], deadBand[6] });
            context.Reset();
        }
    }
}
