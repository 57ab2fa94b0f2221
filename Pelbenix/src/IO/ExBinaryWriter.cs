using System.IO;

namespace Pelbenix.IO
{
    /// <summary>
    /// BinaryWriter (little-endian) with the 24-bit write the device protocols use.
    /// </summary>
    public class ExBinaryWriter : BinaryWriter
    {
        public ExBinaryWriter(Stream output) : base(output)
        {
        }

        public void WriteInt24(int value)
        {
            Write((byte)value);
            Write((byte)(value >> 8));
            Write((byte)(value >> 16));
        }
    }
}
