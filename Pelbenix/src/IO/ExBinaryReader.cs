using System.IO;

namespace Pelbenix.IO
{
    /// <summary>
    /// BinaryReader (little-endian) with the 24-bit reads the device protocols use.
    /// </summary>
    public class ExBinaryReader : BinaryReader
    {
        public ExBinaryReader(Stream input) : base(input)
        {
        }

        public int ReadInt24()
        {
            var value = (int)ReadUint24();
            return (value & 0x800000) != 0 ? value - 0x1000000 : value;
        }

        public uint ReadUint24()
        {
            var bytes = ReadBytes(3);
            if (bytes.Length < 3) throw new EndOfStreamException();
            return (uint)(bytes[0] | bytes[1] << 8 | bytes[2] << 16);
        }
    }
}
