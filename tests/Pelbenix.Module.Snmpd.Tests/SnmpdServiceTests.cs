using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using NUnit.Framework;
using Pelbenix.Bms.AlarmService;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;

namespace Pelbenix.Module.Snmpd.Tests
{
    [TestFixture, NonParallelizable]
    public class SnmpdServiceTests
    {
        private const string BankOid = "1.3.6.1.4.1.33558.10.3";
        private Bank _bank;

        [SetUp]
        public void SetUp()
        {
            ServerContext.Instance.Reset();
            _bank = new Bank
            {
                Id = Guid.NewGuid(),
                Name = "Bank3",
                NumOfCells = 2,
                Oid = 3,
                DeviceInfo = new DeviceInfo { Id = Guid.NewGuid(), DeviceType = DeviceType.BQMS, LinkInfo = "127.0.0.1:9000", Period = 60 },
                BankDc = new BankDc { Voltage = 52.5, Current = -3.25 },
                CellList = new List<Cell>
                {
                    new Cell { CellNo = 1, Voltage = new Voltage { Value = 2.21 } },
                    new Cell { CellNo = 2, Voltage = new Voltage { Value = 2.19 }, Resistance = new Resistance { Value = 0.45 } }
                }
            };
            var dcVoltage = _bank.AlarmStandards.DcVoltage;
            dcVoltage.HighOverLimit = 54;
            _bank.AlarmStandards.DcVoltage = dcVoltage;
            ServerContext.Instance.BankDbContainer.InitBank(_bank);
        }

        private static int FreeUdpPort()
        {
            using (var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)socket.Client.LocalEndPoint).Port;
            }
        }

        private static SnmpMessage GetNext(int port, string oid)
        {
            var request = new SnmpMessage(VersionCode.V1, new OctetString("public"), SnmpType.GetNextRequestPdu, 42, ErrorCode.NoError, 0,
                new List<Variable> { new Variable(new ObjectIdentifier(oid)) });
            using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                client.Client.ReceiveTimeout = 3000;
                var bytes = request.ToBytes();
                client.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, port));
                IPEndPoint from = null;
                var answer = client.Receive(ref from);
                return SnmpMessage.Parse(answer, answer.Length);
            }
        }

        [Test]
        public void Agent_AnswersGetAndGetNextWithTheBanksValues()
        {
            var port = FreeUdpPort();
            var service = new SnmpdService(new Option { Port = port, Encoding = Encoding.UTF8 });
            service.Start();
            try
            {
                var agent = new IPEndPoint(IPAddress.Loopback, port);
                var ids = new[] { ".1.1.0", ".1.2.0", ".2.1.0", ".2.2.0", ".3.2.1.0", ".3.2.2.0", ".4.1.0" };
                var values = Messenger.Get(VersionCode.V1, agent, new OctetString("public"),
                    ids.Select(id => new Variable(new ObjectIdentifier(BankOid + id))).ToList(), 3000);
                Assert.That(values.Select(v => v.Data.ToString()), Is.EqualTo(new[] { "Bank3", "127.0.0.1", "52.5", "-3.25", "2.19", "0.45", "54" }));
                Assert.That(values[1].Data, Is.InstanceOf<IP>());

                // The walk goes from the DC data (.2) into the cell tables (.3), then to the alarm table (.4).
                var next = GetNext(port, BankOid + ".2.2.0");
                Assert.That(next.Variables[0].Id.ToString(), Is.EqualTo(BankOid + ".3.1.1.0"));
                Assert.That(next.Variables[0].Data.ToString(), Is.EqualTo("2.21"));
                Assert.That(GetNext(port, BankOid + ".3.2.4.0").Variables[0].Id.ToString(), Is.EqualTo(BankOid + ".4.1.0"));
                Assert.That(GetNext(port, BankOid + ".1.1").Variables[0].Id.ToString(), Is.EqualTo(BankOid + ".1.1.0"), "a column starts at its first object");
                var end = GetNext(port, BankOid + ".4.16.0");
                Assert.That(end.ErrorStatus, Is.EqualTo(ErrorCode.NoSuchName));

                var unknown = Assert.Throws<SnmpException>(() => Messenger.Get(VersionCode.V1, agent, new OctetString("public"),
                    new List<Variable> { new Variable(new ObjectIdentifier(BankOid + ".1.1.0")), new Variable(new ObjectIdentifier(BankOid + ".9.9.0")) }, 3000));
                Assert.That(unknown.Status, Is.EqualTo(ErrorCode.NoSuchName));
                Assert.That(unknown.Index, Is.EqualTo(2));

                var readOnly = Assert.Throws<SnmpException>(() => Messenger.Set(VersionCode.V1, agent, new OctetString("public"),
                    new List<Variable> { new Variable(new ObjectIdentifier(BankOid + ".1.1.0"), new OctetString("x")) }, 3000));
                Assert.That(readOnly.Status, Is.EqualTo(ErrorCode.NoSuchName));
                Assert.Throws<TimeoutException>(() => Messenger.Get(VersionCode.V1, agent, new OctetString("wrong"),
                    new List<Variable> { new Variable(new ObjectIdentifier(BankOid + ".1.1.0")) }, 300), "other community is dropped");
            }
            finally
            {
                service.Stop();
            }
        }

        [Test]
        public void SendTrapV1EntSpecific_SendsEnterpriseTrapWithAlarmText()
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                receiver.Client.ReceiveTimeout = 3000;
                var option = new Option();
                option.TrapList.Add(new Trap.Trap { IpEndPoint = (IPEndPoint)receiver.Client.LocalEndPoint, Community = "traps", Encoding = Encoding.UTF8, Off = false });
                var item = new AlarmItemFactory().NewBankAlarmItem(_bank.Id, AlarmBankSubCategory.DcVoltage, HighLowState.HIGH_OVER, 54, 55.5);

                new SnmpdService(option).SendTrapV1EntSpecific(item);

                IPEndPoint from = null;
                var message = Tlv(receiver.Receive(ref from)).Single();
                var fields = Tlv(message.Content);
                Assert.That(((OctetString)fields[1].Data).ToString(), Is.EqualTo("traps"));
                Assert.That(fields[2].Tag, Is.EqualTo(0xA4), "v1 trap PDU");
                var trap = Tlv(fields[2].Content);
                Assert.That(trap[0].Data.ToString(), Is.EqualTo("1.3.6.1.4.1.33558"), "enterprise");
                Assert.That(((Integer32)trap[2].Data).ToInt32Value, Is.EqualTo((int)GenericCode.EnterpriseSpecific));
                Assert.That(((Integer32)trap[3].Data).ToInt32Value, Is.EqualTo(31), "specific code: DC voltage high");
                var binding = (Sequence)((Sequence)trap[5].Data)[0];
                Assert.That(binding[0].ToString(), Is.EqualTo(BankOid + ".2.1"));
                Assert.That(Encoding.UTF8.GetString(((OctetString)binding[1]).GetRaw()), Is.EqualTo("<Bank3> 전압 상한이상  경보발생값: 55.5V 경보임계값: 54V"));

                // Cell warnings take the codes EntTrapSpec gives them: voltage over 45, resistance 43.
                var factory = new AlarmItemFactory();
                foreach (var (cellItem, code) in new[]
                {
                    (factory.NewCellAlarmItem(_bank.Id, 1, AlarmCellSubCategory.CellVolt, HighLowState.HIGH_WARN, 0, 2.4, 2.45), 45),
                    (factory.NewCellAlarmItem(_bank.Id, 2, AlarmCellSubCategory.CellResistance, State.WARNING, 0.4, 0.5, 0.55), 43),
                })
                {
                    new SnmpdService(option).SendTrapV1EntSpecific(cellItem);
                    trap = Tlv(Tlv(Tlv(receiver.Receive(ref from)).Single().Content)[2].Content);
                    Assert.That(((Integer32)trap[3].Data).ToInt32Value, Is.EqualTo(code), cellItem.SubCategory.ToString());
                }
            }
        }

        [Test]
        public void SaveConfigThenLoadConfig_RoundTripsTheOptions()
        {
            var path = Path.GetTempFileName();
            try
            {
                var option = new Option { Port = 1161, GetCommunity = "reader", SetCommunity = "writer", Encoding = Encoding.UTF8, Off = true };
                option.TrapList.Add(new Trap.Trap { IpEndPoint = new IPEndPoint(IPAddress.Loopback, 1162), Community = "traps", Encoding = Encoding.GetEncoding(1252), Off = false });
                option.SaveConfig(path);

                var loaded = new Option().LoadConfig(path);
                Assert.That(new object[] { loaded.Port, loaded.GetCommunity, loaded.SetCommunity, loaded.Encoding.WebName, loaded.Off },
                    Is.EqualTo(new object[] { 1161, "reader", "writer", "utf-8", true }));
                var trap = loaded.TrapList.Single();
                Assert.That(new object[] { trap.IpEndPoint, trap.Community, trap.Encoding.WebName, trap.Off },
                    Is.EqualTo(new object[] { new IPEndPoint(IPAddress.Loopback, 1162), "traps", "Windows-1252", false }));
            }
            finally
            {
                File.Delete(path);
            }
        }

        private class Element
        {
            public int Tag;
            public byte[] Content;
            public ISnmpData Data;
        }

        /// <summary>Splits BER elements; simple types are decoded through the library's DataFactory.</summary>
        private static List<Element> Tlv(byte[] bytes)
        {
            var list = new List<Element>();
            for (int i = 0; i < bytes.Length;)
            {
                int start = i, tag = bytes[i++], length = bytes[i++];
                if (length > 0x80)
                {
                    int count = length & 0x7F;
                    length = 0;
                    while (count-- > 0) length = (length << 8) | bytes[i++];
                }
                var element = new Element { Tag = tag, Content = bytes.Skip(i).Take(length).ToArray() };
                try
                {
                    element.Data = DataFactory.CreateSnmpData(bytes.Skip(start).Take(i - start + length).ToArray());
                }
                catch (InvalidDataException)
                {
                    // The trap PDU and TimeTicks (and the message holding them) have no type in DataFactory.
                }
                list.Add(element);
                i += length;
            }
            return list;
        }
    }
}
