using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using NUnit.Framework;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Bms.Tests;
using Pelbenix.Can;
using Pelbenix.IO;
using Pelbenix.Linkers;
using Pelbenix.Module.DataService.MariadbMybatis;
using Pelbenix.Module.LinkService.Bqms.Model;
using Pelbenix.Module.LinkService.Ipqms.Model;
using Pelbenix.Module.Modbus;
using Pelbenix.Module.Modbus.Tests;

namespace LorraVan.Tests
{
    /// <summary>
    /// Runs the server in this process the way the service host does, and talks to it as a device
    /// and as a remote client over loopback.
    /// </summary>
    [TestFixture, NonParallelizable]
    public class SnetServerTests
    {
        /// <summary>Calls the service's own start and stop.</summary>
        private class Host : Snet2Demone
        {
            public void Begin() => OnStart(new string[0]);
            public void End() => OnStop();
        }

        private const string DeviceKey = "127.0.0.1";
        private const string SnmpDeviceKey = "127.0.0.2";
        private const string BdsDeviceKey = "127.0.0.3";
        private const string BqmsDeviceKey = "127.0.0.4";
        private readonly Host _host = new Host();
        private TcpClient _device;
        private Guid _bankId;

        [OneTimeSetUp]
        public void StartServer()
        {
            RemoveStoredTestBanks();
            _host.Begin();
        }

        [OneTimeTearDown]
        public void StopServer()
        {
            _device?.Close();
            _host.End();
            RemoveStoredTestBanks();
        }

        [Test, Order(1)]
        public void PortsAnswer()
        {
            foreach (var port in new[] { 9000, 4917, 9001, 502 })
            {
                using (var client = new TcpClient())
                {
                    Assert.DoesNotThrow(() => client.Connect(IPAddress.Loopback, port), "tcp " + port);
                }
            }

            // No bank has OID 0, so the agent answers NoSuchName; no answer would time out instead.
            var oid = new List<Variable> { new Variable(new ObjectIdentifier("1.3.6.1.4.1.33558.10.0.1.1.0")) };
            Assert.That(() => Messenger.Get(VersionCode.V1, new IPEndPoint(IPAddress.Loopback, 161), new OctetString("public"), oid, 2000),
                Throws.InstanceOf<SnmpException>());
        }

        [Test, Order(2)]
        public void UnregisteredDeviceIsHeldThenBoundOnceAClientAddsItsBank()
        {
            _device = new TcpClient();
            _device.Connect(IPAddress.Loopback, 9000);
            _device.ReceiveTimeout = 3000;
            var stream = _device.GetStream();
            Assert.That(ReadExactly(stream, 2), Is.EqualTo(new byte[2]), "keep-alive while unregistered");

            using (var client = new RemoteClient())
            {
                var waiting = client.Request(ProtoPack.SystemCate(PackMsg.REQ_SYSTEM_DEVICES_NOT_REGISTED, Guid.Empty, Guid.NewGuid()));
                var device = waiting.First(p => p.Type == PackType.DeviceInfoList).Get<List<DeviceInfo>>().Single(d => d.LinkInfo == DeviceKey);

                device.DeviceType = DeviceType.IPQMS;
                device.Period = 10;
                var bank = new Bank
                {
                    Name = "test bank " + DeviceKey,
                    NumOfCells = 4,
                    DeviceInfo = device,
                    DeviceChannel = new DeviceChannel(device.Id, new List<UnitChannel> { new UnitChannel { Id = device.Id, UnitNo = 1, NumOfChannel = 4 } }),
                };
                bank.AlarmStandards.Discharge = new DetectStandard { Detect = -10, Release = -1 };
                var ack = client.Request(ProtoPack.SystemCate(PackMsg.REQ_ADD_NEW_BANK, Guid.Empty, PackType.Bank, bank, Guid.NewGuid())).Last();
                Assert.That(ack.Get<PackResponseAck>().State, Is.EqualTo(ResponseState.SUCCESS));
                _bankId = ServerContext.Instance.BankDbContainer.ToBankArray().Single(b => b.DeviceInfo.Id == device.Id).Id;
            }

            Bank stored = null;
            Assert.That(() =>
            {
                SendIpqms(stream, IpqmsProtocol.DC_AC, DcFrame());
                ServerContext.Instance.BankDbContainer.TryGetBank(_bankId, out stored);
                return stored.BankDc.Voltage;
            }, Is.EqualTo(52.3).After(5000, 500));
            Assert.That(stored.DeviceInfo.IsNotRegisted, Is.False);

            // Once bound, the device is marked off when it leaves, and on when it is back.
            _device.Close();
            Assert.That(() => stored.DeviceInfo.MonitorState, Is.EqualTo(MonitorState.Offline).After(5000, 200), "off when it leaves");
            _device = new TcpClient();
            _device.Connect(IPAddress.Loopback, 9000);
            _device.ReceiveTimeout = 3000;
            Assert.That(() => stored.DeviceInfo.MonitorState, Is.EqualTo(MonitorState.Online).After(5000, 200), "on when it is back");
        }

        [Test, Order(3)]
        public void RemoteMeasureCommandReachesTheDevice()
        {
            Assume.That(_bankId, Is.Not.EqualTo(Guid.Empty));
            var stream = _device.GetStream();
            while (_device.Available > 0) stream.ReadByte();

            using (var client = new RemoteClient())
            {
                client.Request(ProtoPack.DeviceCommandCatePack(PackMsg.REQ_MESURING_RESISTANCE, _bankId));
            }

            // IPQMS start command: FD 'PQMS' length 4, 60 01 00 00, CRC, FB.
            var frame = new List<byte>();
            do frame.Add(ReadExactly(stream, 1)[0]); while (frame.Last() != 0xFB);
            Assert.That(frame.Skip(frame.LastIndexOf(0xFD)).Skip(9).Take(2), Is.EqualTo(new byte[] { 0x60, 0x01 }));
        }

        [Test, Order(4)]
        public void ModbusOnlineRegisterFollowsTheDevice()
        {
            // A BDS device, online while its link is up, is added before it connects.
            using (var client = new RemoteClient())
            {
                client.Request(ProtoPack.SystemCate(PackMsg.REQ_ADD_NEW_BANK, Guid.Empty, PackType.Bank, NewBank(BdsDeviceKey, DeviceType.BDS_ICOM), Guid.NewGuid()));
            }
            var bankId = ServerContext.Instance.BankDbContainer.ToBankArray().Single(b => b.DeviceInfo.LinkInfo == BdsDeviceKey).Id;
            // EEPS map: input register 0 of the bank's block of 1000.
            var online = 1000 * BankIndex(bankId);

            for (var pass = 0; pass < 2; pass++)
            {
                using (var device = new TcpClient(new IPEndPoint(IPAddress.Parse(BdsDeviceKey), 0)))
                {
                    device.Connect(IPAddress.Loopback, 9000);
                    Assert.That(() => ModbusTestClient.Read(502, 4, online, 1)[0], Is.EqualTo(1).After(5000, 200), "online");
                }
                Assert.That(() => ModbusTestClient.Read(502, 4, online, 1)[0], Is.EqualTo(0).After(5000, 200), "offline");
            }
        }

        [Test, Order(5)]
        public void RestartKeepsTheBankAndItsCellMemos()
        {
            Assume.That(_bankId, Is.Not.EqualTo(Guid.Empty));
            using (var client = new RemoteClient())
            {
                client.Request(ProtoPack.CellMemo(PackMsg.REQ_UpdateCellMemo, _bankId, 2, "replaced"));
                client.Request(ProtoPack.CellMemo(PackMsg.REQ_UpdateCellMemo, _bankId, 3, "swollen"));
            }
            Restart();

            Assert.That(ServerContext.Instance.BankDbContainer.TryGetBank(_bankId, out var bank), Is.True);
            Assert.That(bank.Name, Is.EqualTo("test bank " + DeviceKey));
            Assert.That(ServerContext.Instance.KeyDeviceIdMap[DeviceKey], Is.EqualTo(bank.DeviceInfo.Id));
            Assert.That(bank.CellInfoList.Select(c => c.CellNumber + " " + c.Memo), Is.EquivalentTo(new[] { "2 replaced", "3 swollen" }));
        }

        [Test, Order(6)]
        public void ProgramTypeSettingPicksTheModbusMap()
        {
            Assume.That(_bankId, Is.Not.EqualTo(Guid.Empty));
            _host.End();
            // LorraVan.exe with ProgramType set for the multi-bank map runs in a domain of its own.
            var config = Path.Combine(TestContext.CurrentContext.WorkDirectory, "multibank.config");
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
                .Replace("\"ProgramType\" value=\"EEPS\"", "\"ProgramType\" value=\"Korea\""));
            var domain = AppDomain.CreateDomain("multibank", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            domain.SetData("bankId", _bankId);
            domain.DoCallBack(WriteThresholdsOverModbus);
            Assert.That(domain.GetData("map"), Is.EqualTo("ModbusService"));
            Assert.That(domain.GetData("echo"), Is.EqualTo(new ushort[] { 25, 17, 480 }), "AR01-AR03");

            ServerContext.Instance.Reset();
            LinkerContext.Default.Reset();
            _host.Begin();
            Assert.That(ServerContext.Instance.ModbusService, Is.InstanceOf<ModbusEEPSService>());
            ServerContext.Instance.BankDbContainer.TryGetBank(_bankId, out var bank);
            var standards = bank.AlarmStandards;
            Assert.That(new[] { standards.CellVoltage.HighOverLimit, standards.CellVoltage.LowOverLimit, standards.CellTemperature.HighOverLimit },
                Is.EqualTo(new[] { 2.5, 1.7, 48 }), "stored");
        }

        /// <summary>Starts the server, writes RS01-RS03 of the bank at 31830 + 50 * index and reads AR01-AR03 from 31821.</summary>
        private static void WriteThresholdsOverModbus()
        {
            var host = new Host();
            host.Begin();
            try
            {
                var block = 50 * BankIndex((Guid)AppDomain.CurrentDomain.GetData("bankId"));
                AppDomain.CurrentDomain.SetData("map", ServerContext.Instance.ModbusService.GetType().Name);
                ModbusTestClient.Request(502, 16, 31830 + block, 3, 25, 17, 480);
                AppDomain.CurrentDomain.SetData("echo", ModbusTestClient.Read(502, 3, 31821 + block, 3));
            }
            finally
            {
                host.End();
            }
        }

        [Test, Order(7)]
        public void SnmpDeviceGetsTheClientsCommandsAsSets()
        {
            const string H = "1.3.6.1.4.1.33558.1";
            using (var agent = new SnmpTestAgent(SnmpDeviceKey))
            using (var client = new RemoteClient())
            {
                agent.Values[H + ".2.3"] = "w";
                agent.Values[H + ".4.21"] = "24-01-02 03:04:05";
                client.Request(ProtoPack.SystemCate(PackMsg.REQ_ADD_NEW_BANK, Guid.Empty, PackType.Bank, NewBank(SnmpDeviceKey, DeviceType.BDS_SNMP), Guid.NewGuid()));
                var stored = ServerContext.Instance.BankDbContainer.ToBankArray().Single(b => b.DeviceInfo.LinkInfo == SnmpDeviceKey);
                // SETs go only to a device that answers the poll.
                Assert.That(() => stored.DeviceInfo.MonitorState, Is.EqualTo(MonitorState.Online).After(10000, 200));

                client.Request(ProtoPack.DeviceCommandCatePack(PackMsg.REQ_MESURING_RESISTANCE, stored.Id));
                Assert.That(() => agent.Values[H + ".2.3"], Is.EqualTo("S").After(5000, 200), "measure");

                client.Request(ProtoPack.BankDataCatePack(PackMsg.REQ_SET_DEVICE_PERIOD, stored.Id, PackType.PackInt32,
                    PackInt32.Create(30), ProtoPack.Option.SET));
                Assert.That(() => agent.Values.TryGetValue(H + ".2.4.1", out var period) ? period : null, Is.EqualTo("30").After(5000, 200), "period");

                var dcVoltage = stored.AlarmStandards.DcVoltage;
                dcVoltage.HighOverLimit = 58;
                dcVoltage.LowOverLimit = 44;
                client.Request(ProtoPack.BankDataCatePack(PackMsg.REQ_SET_ALARM_STANDARD_OF_DC_VOLT, stored.Id,
                    PackType.HighLowAlarmStandard, dcVoltage, ProtoPack.Option.SET));
                Assert.That(() => agent.Values.TryGetValue(H + ".2.11.1.2", out var low) ? low : null, Is.EqualTo("44").After(5000, 200), "DC voltage low");
                Assert.That(agent.Values[H + ".2.11.1.1"], Is.EqualTo("58"), "DC voltage high");

                // The polling ends with the server's stop and comes back with its next start.
                _host.End();
                var requests = agent.Requests;
                Thread.Sleep(4000);
                Assert.That(agent.Requests, Is.EqualTo(requests), "no request after the stop");
                LinkerContext.Default.Reset();
                _host.Begin();
                Assert.That(() => agent.Requests, Is.GreaterThan(requests).After(10000, 200), "polled after the start");
            }
        }

        [Test, Order(8)]
        public void ReconnectedBqmsDeviceGetsEachOutputOnce()
        {
            using (var client = new RemoteClient())
            {
                client.Request(ProtoPack.SystemCate(PackMsg.REQ_ADD_NEW_BANK, Guid.Empty, PackType.Bank, NewBank(BqmsDeviceKey, DeviceType.BQMS), Guid.NewGuid()));
            }
            // Each bind waits 3 s before it asks the device for its id info.
            using (var first = new TcpClient(new IPEndPoint(IPAddress.Parse(BqmsDeviceKey), 0)))
            {
                first.Connect(IPAddress.Loopback, 9000);
                Thread.Sleep(4000);
            }
            using (var device = new TcpClient(new IPEndPoint(IPAddress.Parse(BqmsDeviceKey), 0)))
            {
                device.Connect(IPAddress.Loopback, 9000);
                Thread.Sleep(4000);
                var stream = device.GetStream();
                while (device.Available > 0) stream.ReadByte();

                // The first input signal frame sets the outputs: three SET_OUT_CONTRACT frames.
                var inputs = new CanBuffer { CanID = BqmsReceiveId.OUT_CONTRACT };
                inputs[2] = 1;
                var frame = new MemoryStream();
                new CanSerialEncoder().TryEncode(inputs, frame, out _);
                stream.Write(frame.ToArray(), 0, (int)frame.Length);
                Thread.Sleep(2500);
                var received = new byte[device.Available];
                stream.Read(received, 0, received.Length);
                new CanSerialDecoder().TryDecode(received, 0, received.Length, out var frames, out _);
                Assert.That(frames.Count(f => f.CanID == BqmsSendId.SET_OUT_CONTRACT), Is.EqualTo(3));
            }
        }

        /// <summary>Stops and starts the server as a new process would, with nothing in memory.</summary>
        private void Restart()
        {
            _host.End();
            ServerContext.Instance.Reset();
            LinkerContext.Default.Reset();
            _host.Begin();
        }

        /// <summary>The bank's place in the name order, which gives its Modbus register block.</summary>
        private static int BankIndex(Guid bankId) => ServerContext.Instance.BankDbContainer.ToBankArray().OrderBy(b => b.Name).ToList().FindIndex(b => b.Id == bankId);

        private static Bank NewBank(string linkInfo, DeviceType type) => new Bank
        {
            Name = "test bank " + linkInfo,
            NumOfCells = 4,
            DeviceInfo = new DeviceInfo { DeviceType = type, LinkInfo = linkInfo, Period = 10 },
            DeviceChannel = new DeviceChannel(Guid.Empty, new List<UnitChannel> { new UnitChannel { UnitNo = 1, NumOfChannel = 4 } }),
        };

        /// <summary>IPQMS DC frame: device no, state Run, period 10, no discharge, no fault, 52.3 V, 0 A, the rest 0.</summary>
        private static byte[] DcFrame()
        {
            var dc = new MemoryStream();
            using (var w = new ExBinaryWriter(dc))
            {
                w.Write((ushort)1); w.Write((byte)IpqmsState.Run); w.Write((ushort)10); w.Write((byte)0); w.Write((byte)0);
                w.Write((ushort)523); w.Write(new byte[16]); w.Write(new byte[6]);
            }
            return dc.ToArray();
        }

        private static void SendIpqms(Stream stream, IpqmsProtocol protocol, byte[] payload)
        {
            var pdu = BitConverter.GetBytes(payload.Length + 1).Concat(new[] { (byte)protocol }).Concat(payload).ToArray();
            var raw = new[] { (byte)0xFD }.Concat("PQMS".Select(c => (byte)c)).Concat(pdu).Concat(Crc16.MakeCRC(pdu)).Concat(new[] { (byte)0xFB }).ToArray();
            var frame = SpecificEncoder.Encode(raw);
            stream.Write(frame, 0, frame.Length);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (var read = 0; read < count;)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n == 0) throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        /// <summary>Banks an earlier run left for the test's device addresses.</summary>
        private static void RemoveStoredTestBanks()
        {
            var repositories = new RepositoryContainer();
            foreach (var device in repositories.InfoRepository.FindAll<DeviceInfo>().Where(d => d.LinkInfo != null && new[] { DeviceKey, SnmpDeviceKey, BdsDeviceKey, BqmsDeviceKey }.Contains(d.LinkInfo.Split(':')[0])))
            {
                repositories.DeleteBank(device.BankId);
            }
        }

        /// <summary>A remote client: sends a pack and reads the replies up to its ack.</summary>
        private class RemoteClient : IDisposable
        {
            private readonly TcpClient _tcp = new TcpClient();

            public RemoteClient()
            {
                _tcp.Connect(IPAddress.Loopback, 9001);
                _tcp.ReceiveTimeout = 10000;
            }

            public List<ProtoPack> Request(ProtoPack pack)
            {
                var bytes = ProtoPack.Serialize(pack);
                _tcp.GetStream().Write(bytes, 0, bytes.Length);
                var replies = new List<ProtoPack>();
                do
                {
                    replies.Add(ProtoPack.Deserialize(_tcp.GetStream()));
                } while (replies.Last().Type != PackType.PackResponseAck || replies.Last().Msg != pack.Msg);
                return replies;
            }

            public void Dispose() => _tcp.Close();
        }
    }
}
