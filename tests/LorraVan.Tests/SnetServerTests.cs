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
using Pelbenix.IO;
using Pelbenix.Linkers;
using Pelbenix.Module.DataService.MariadbMybatis;
using Pelbenix.Module.LinkService.Ipqms.Model;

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

            // DC frame: device no, state Run, period 10, no discharge, no fault, 52.3 V, 0 A, the rest 0.
            var dc = new MemoryStream();
            using (var w = new ExBinaryWriter(dc))
            {
                w.Write((ushort)1); w.Write((byte)IpqmsState.Run); w.Write((ushort)10); w.Write((byte)0); w.Write((byte)0);
                w.Write((ushort)523); w.Write(new byte[16]); w.Write(new byte[6]);
            }
            Bank stored = null;
            Assert.That(() =>
            {
                SendIpqms(stream, IpqmsProtocol.DC_AC, dc.ToArray());
                ServerContext.Instance.BankDbContainer.TryGetBank(_bankId, out stored);
                return stored.BankDc.Voltage;
            }, Is.EqualTo(52.3).After(5000, 500));
            Assert.That(stored.DeviceInfo.IsNotRegisted, Is.False);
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
        public void RestartKeepsTheBank()
        {
            Assume.That(_bankId, Is.Not.EqualTo(Guid.Empty));
            _host.End();
            // a new process starts with nothing in memory
            ServerContext.Instance.Reset();
            LinkerContext.Default.Reset();
            _host.Begin();

            Assert.That(ServerContext.Instance.BankDbContainer.TryGetBank(_bankId, out var bank), Is.True);
            Assert.That(bank.Name, Is.EqualTo("test bank " + DeviceKey));
            Assert.That(ServerContext.Instance.KeyDeviceIdMap[DeviceKey], Is.EqualTo(bank.DeviceInfo.Id));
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

        /// <summary>Banks an earlier run left for the test's device address.</summary>
        private static void RemoveStoredTestBanks()
        {
            var repositories = new RepositoryContainer();
            foreach (var device in repositories.InfoRepository.FindAll<DeviceInfo>().Where(d => d.LinkInfo != null && d.LinkInfo.Split(':')[0] == DeviceKey))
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
