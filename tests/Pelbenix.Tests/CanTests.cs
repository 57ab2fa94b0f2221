using System.IO;
using System.Linq;
using NUnit.Framework;
using Pelbenix.Can;

namespace Pelbenix.Tests
{
    public class CanTests
    {
        [Test]
        public void EncodedFramesDecodeAndPartialFrameIsRemain()
        {
            var first = new CanBuffer { CanID = 0x18FF50E5 };
            using (var w = first.GetWriter())
            {
                w.Write((ushort)3300);
                w.WriteInt24(-2);
            }
            var second = new CanBuffer { CanID = 7 };
            second[7] = 0xFB;

            var encoder = new CanSerialEncoder();
            var stream = new byte[1 + 2 * CanSerial.Size + 5];
            stream[0] = 0x33; // noise before the first head
            Assert.IsTrue(encoder.TryEncode(first, stream, 1, out var size));
            Assert.AreEqual(CanSerial.Size, size);
            var ms = new MemoryStream();
            Assert.IsTrue(encoder.TryEncode(second, ms, out size));
            var encoded = ms.ToArray();
            encoded.CopyTo(stream, 1 + CanSerial.Size);
            encoded.Take(5).ToArray().CopyTo(stream, 1 + 2 * CanSerial.Size); // partial third frame

            Assert.IsTrue(new CanSerialDecoder().TryDecode(stream, 0, stream.Length, out var frames, out var remain));
            Assert.AreEqual(2, frames.Length);
            Assert.AreEqual(5, remain);
            Assert.AreEqual(0x18FF50E5, frames[0].CanID);
            using (var r = frames[0].GetReader())
            {
                Assert.AreEqual(3300, r.ReadUInt16());
                Assert.AreEqual(-2, r.ReadInt24());
            }
            Assert.AreEqual(7, frames[1].CanID);
            CollectionAssert.AreEqual(second.ToDataArray(), frames[1].ToDataArray());
        }

        [Test]
        public void FrameWithWrongTailIsSkipped()
        {
            var stream = new byte[2 * CanSerial.Size];
            var encoder = new CanSerialEncoder();
            encoder.TryEncode(new CanBuffer { CanID = 1 }, stream, 0, out _);
            encoder.TryEncode(new CanBuffer { CanID = 2 }, stream, CanSerial.Size, out _);
            stream[CanSerial.Size - 1] = 0x00;

            Assert.IsTrue(new CanSerialDecoder().TryDecode(stream, 0, stream.Length, out var frames, out var remain));
            Assert.AreEqual(2, frames.Single().CanID);
            Assert.AreEqual(0, remain);
        }
    }
}
