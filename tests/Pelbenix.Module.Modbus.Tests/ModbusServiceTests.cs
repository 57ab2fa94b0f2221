using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Moq;
using NUnit.Framework;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.DataAccessLayer.Alarm;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;

namespace Pelbenix.Module.Modbus.Tests
{
    [TestFixture, NonParallelizable]
    public class ModbusServiceTests
    {
        private Bank _a;
        private Bank _b;

        [SetUp]
        public void SetUp()
        {
            ServerContext.Instance.Reset();
            // Added out of name order: the register blocks follow the names, so "B" is block 1.
            _b = NewBank("B", 52.3, -4.5, 2.31);
            _a = NewBank("A", 26.1, 1.0, 2.05);
            ServerContext.Instance.BankDbContainer.InitBank(_b);
            ServerContext.Instance.BankDbContainer.InitBank(_a);
        }

        private static Bank NewBank(string name, double volt, double current, double cellVolt)
        {
            var bank = new Bank
            {
                Id = Guid.NewGuid(),
                Name = name,
                NumOfCells = 2,
                DeviceInfo = new DeviceInfo { Id = Guid.NewGuid(), DeviceType = DeviceType.BQMS, MonitorState = MonitorState.Online },
                BankDc = new BankDc { Voltage = volt, Current = current },
                CellList = new List<Cell>
                {
                    new Cell { CellNo = 1, Voltage = new Voltage { Value = cellVolt }, Resistance = new Resistance { Value = 0.512 }, Temperature = new Temperature { Value = 24.5 } },
                    new Cell { CellNo = 2, Voltage = new Voltage { Value = 2.2 }, Resistance = new Resistance { Value = 0.4 }, Temperature = new Temperature { Value = 25 } }
                }
            };
            var cellVoltage = bank.AlarmStandards.CellVoltage;
            cellVoltage.HighOverLimit = 2.4;
            cellVoltage.LowOverLimit = 1.8;
            bank.AlarmStandards.CellVoltage = cellVoltage;
            return bank;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Test]
        public void ModbusService_ServesEachBankBlockAsHoldingRegisters()
        {
            var port = FreePort();
            var service = new ModbusService(new ModbusOption { Port = port });
            service.Start();
            try
            {
                // Block of bank "B" (index 1) starts at 31801 + 50.
                var block = ModbusTestClient.Read(port, 3, 31851, 30);
                Assert.That(block[0], Is.EqualTo(1), "31851 online");
                Assert.That(block[13], Is.EqualTo(523), "31864 DC voltage x10");
                Assert.That(block[14], Is.EqualTo(unchecked((ushort)-45)), "31865 DC current x10");
                Assert.That(block[20], Is.EqualTo(24), "31871 AR01 cell voltage high x10");
                Assert.That(block[21], Is.EqualTo(18), "31872 AR02 cell voltage low x10");
                Assert.That(ModbusTestClient.Read(port, 3, 31814, 1)[0], Is.EqualTo(261), "bank A at block 0");
            }
            finally
            {
                service.Stop();
            }
        }

        [Test]
        public void ModbusService_ThresholdWriteChangesBankAlarmStandards()
        {
            // 20 banks: the last block (index 19) starts above 32767, past a signed 16-bit address.
            var banks = Enumerable.Range(0, 18).Select(i => NewBank("C" + i.ToString("00"), 50, 0, 2)).ToList();
            banks.ForEach(ServerContext.Instance.BankDbContainer.InitBank);
            var last = banks.Last();
            var repositories = new Mock<IRepositoryContainer> { DefaultValue = DefaultValue.Mock };
            ServerContext.Instance.InitRepositoryContainer(repositories.Object);
            var port = FreePort();
            var service = new ModbusService(new ModbusOption { Port = port });
            ServerContext.Instance.ModbusService = service;
            service.Start();
            try
            {
                // RS01/RS02 of the last bank: cell voltage high 2.5 V and low 1.7 V, written at 31830 + 50 * 19.
                var response = ModbusTestClient.Request(port, 16, 32780, 2, 25, 17);
                Assert.That(response, Is.EqualTo(new byte[] { 16, 0x80, 0x0C, 0, 2 }));

                Assert.That(last.AlarmStandards.CellVoltage.HighOverLimit, Is.EqualTo(2.5));
                Assert.That(last.AlarmStandards.CellVoltage.LowOverLimit, Is.EqualTo(1.7));
                Assert.That(_b.AlarmStandards.CellVoltage.HighOverLimit, Is.EqualTo(2.4), "other bank unchanged");
                Mock.Get(repositories.Object.InfoRepository).Verify(r => r.Update(It.Is<AlarmStandardsDbItem>(i => i.BankId == last.Id)), Times.AtLeast(2));
                Assert.That(ModbusTestClient.Read(port, 3, 32771, 2), Is.EqualTo(new ushort[] { 25, 17 }), "AR01/AR02 echo the new limits");
            }
            finally
            {
                service.Stop();
                ServerContext.Instance.ModbusService = null;
            }
        }

        [Test]
        public void ModbusEEPSService_ServesBankBlocksAsInputRegistersOn502()
        {
            var service = new ModbusEEPSService(null);
            service.Start();
            try
            {
                var block = ModbusTestClient.Read(502, 4, 1000, 5);
                Assert.That(block[0], Is.EqualTo(1), "online");
                Assert.That(block[2], Is.EqualTo(523), "DC voltage x10");
                Assert.That(ModbusTestClient.Read(502, 4, 1100, 2), Is.EqualTo(new ushort[] { 231, 220 }), "cell voltages x100");
                Assert.That(ModbusTestClient.Read(502, 4, 2, 1)[0], Is.EqualTo(261), "bank A at block 0");
            }
            finally
            {
                service.Stop();
            }
        }

        [Test]
        public void ModbusEEPSService2_ServesBankBlocksAsInputRegistersOn502()
        {
            var service = new ModbusEEPSService2(null);
            service.Start();
            try
            {
                var block = ModbusTestClient.Read(502, 4, 1000, 5);
                Assert.That(block[0], Is.EqualTo(1), "online");
                Assert.That(block[2], Is.EqualTo(523), "DC voltage x10");
                Assert.That(ModbusTestClient.Read(502, 4, 1300, 1)[0], Is.EqualTo(512), "cell 1 resistance x1000");
                Assert.That(ModbusTestClient.Request(502, 3, 0, 1), Is.EqualTo(new byte[] { 0x83, 1 }), "holding registers are not served");
            }
            finally
            {
                service.Stop();
            }
        }
    }
}
