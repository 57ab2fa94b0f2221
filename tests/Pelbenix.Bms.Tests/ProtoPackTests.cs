using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;

namespace Pelbenix.Bms.Tests
{
    public class ProtoPackTests
    {
        [Test]
        public void PacksRoundTripThroughOneStreamWithTheirLengthPrefix()
        {
            var bank = new Bank { Id = Guid.NewGuid(), Name = "bank", NumOfCells = 24, BankDc = new BankDc { Voltage = 52.5 } };
            bank.AlarmStandards.CellVoltage = new HighLowAlarmStandard { IsEnable = true, HighOverLimit = 2.4 };
            var request = ProtoPack.BankDataCatePack(PackMsg.REQ_BANK, bank.Id, PackType.Bank, bank);
            var ack = ProtoPack.ResponseAckPack(request, ResponseState.EMPTY);

            var bytes = new List<byte>(ProtoPack.Serialize(request));
            var first = bytes.Count;
            bytes.AddRange(ProtoPack.Serialize(ack));
            var buffer = bytes.ToArray();

            // A reader knows from the prefix how many bytes the first pack needs.
            Assert.That(ProtoPack.TryReadLength(buffer, 0, buffer.Length, out var length), Is.True);
            Assert.That(length + (length < 128 ? 1 : 2), Is.EqualTo(first));

            using (var stream = new MemoryStream(buffer))
            {
                var read = ProtoPack.Deserialize(stream);
                var readAck = ProtoPack.Deserialize(stream);

                Assert.That(new object[] { read.Category, read.Msg, read.Type, read.Guid }, Is.EqualTo(new object[] { PackMsgCategory.BANK_DATA_GET, PackMsg.REQ_BANK, PackType.Bank, bank.Id }));
                var copy = read.Get<Bank>();
                Assert.That(copy.Name, Is.EqualTo("bank"));
                Assert.That(new[] { copy.NumOfCells, copy.BankDc.Voltage }, Is.EqualTo(new[] { 24, 52.5 }));
                Assert.That(copy.AlarmStandards.CellVoltage.HighOverLimit, Is.EqualTo(2.4));
                Assert.That(readAck.Get<PackResponseAck>().State, Is.EqualTo(ResponseState.EMPTY));
            }
        }
    }
}
