using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using Pelbenix.Dnp;

namespace Pelbenix.Tests
{
    public class DnpTests
    {
        // A remote (0x44) frame: header + CRC, then one block of user data + CRC.
        static byte[] RemoteFrame(ushort dest, ushort src, params byte[] data)
        {
            var header = new List<byte> { 0x05, 0x64, (byte)(5 + data.Length), 0x44 };
            header.AddRange(BitConverter.GetBytes(dest));
            header.AddRange(BitConverter.GetBytes(src));
            var frame = new List<byte>(header);
            frame.AddRange(BitConverter.GetBytes(DnpCrc.MakeCrc(header.ToArray(), 0, 8)));
            frame.AddRange(data);
            frame.AddRange(BitConverter.GetBytes(DnpCrc.MakeCrc(data, 0, data.Length)));
            return frame.ToArray();
        }

        [Test]
        public void RequestCarriesValidCrcs()
        {
            var req = DnpSerialize.GetRequestVoltTempAll(1, 10, 0xC2);
            Assert.AreEqual(18, req.Length);
            Assert.IsTrue(DnpCrc.CheckCrc(req, 0, 10));
            Assert.IsTrue(DnpCrc.CheckCrc(req, 10, 8));
            req[12] ^= 0x01;
            Assert.IsFalse(DnpCrc.CheckCrc(req, 10, 8));
        }

        [Test]
        public void ResponseAtEndOfArrayIsParsedIntoDataPacks()
        {
            // transport, app control, function 0x81 + IIN(2), obj 0x1E var 4 qual 0 range 2..3: 12.345 V, -2.5 C
            var frame = RemoteFrame(1, 10, 0xC0, 0xC2, 0x81, 0x00, 0x00, 0x1E, 0x04, 0x00, 0x02, 0x03, 0x39, 0x30, 0xE7, 0xFF);
            var buffer = new byte[] { 0xAA, 0x05 }.Concat(frame).ToArray();

            Assert.IsTrue(DnpDeserialize.TryDeserialize(buffer, 0, buffer.Length, out var packs, out var res, out var remain));
            Assert.AreEqual(0, remain);
            Assert.AreEqual(0, res.Count);
            var datas = packs.Single().Datas;
            Assert.AreEqual(DataType.TotalVoltage, datas[0].DataType);
            Assert.AreEqual(12.345, datas[0].Value, 1e-9);
            Assert.AreEqual(DataType.AmbientTemp, datas[1].DataType);
            Assert.AreEqual(-2.5, datas[1].Value, 1e-9);

            // Noise with no start pair up to the end of the array is dropped, not read past.
            var noise = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 0x05 };
            Assert.IsFalse(DnpDeserialize.TryDeserialize(noise, 0, noise.Length, out packs, out res, out remain));
            Assert.AreEqual(0, remain);
        }
    }
}
