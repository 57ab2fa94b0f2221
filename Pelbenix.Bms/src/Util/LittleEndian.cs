/*
 * Converts between integers and little-endian byte arrays whatever the host's byte order. Readers
 * use BitConverter directly on little-endian hosts and reverse the bytes otherwise, while writers
 * take BitConverter's bytes and reverse them on big-endian hosts. BufferParsingHelper uses the
 * readers to parse device buffers.
 */
using System;
using System.Linq;
using System.Text;

namespace Pelbenix.Bms.Util
{
    public class LittleEndian
    {
        public static ushort ToUint16(byte[] bytes)
        {
            return ToUint16(bytes, 0);
        }

        public static ushort ToUint16(byte[] bytes, int index)
        {
            ushort result;
            if (BitConverter.IsLittleEndian)
            {
                result = BitConverter.ToUInt16(bytes, index);
            }
            else
            {
                // On a big-endian host BitConverter reads the bytes big-endian, so getting them
                // back and reversing them yields what the same bytes mean in little-endian order.
                // Example: bytes 0x01 0x02 read as 0x0102, are reversed to 0x02 0x01, and are
                // reread as 0x0201.
                var localBytes = BitConverter.GetBytes(BitConverter.ToUInt16(bytes, index));
                Array.Reverse(localBytes);
                result = BitConverter.ToUInt16(localBytes, 0);
            }

            return result;
        }

        public static short ToInt16(byte[] bytes, int index)
        {
            short result;
            if (BitConverter.IsLittleEndian)
            {
                result = BitConverter.ToInt16(bytes, index);
            }
            else
            {
                var localBytes = BitConverter.GetBytes(BitConverter.ToInt16(bytes, index));
                Array.Reverse(localBytes);
                result = BitConverter.ToInt16(localBytes, 0);
            }

            return result;
        }

        public static int ToInt32(byte[] bytes)
        {
            return ToInt32(bytes, 0);
        }

        public static int ToInt32(byte[] bytes, int index)
        {
            int result;

            if (BitConverter.IsLittleEndian)
            {
                result = BitConverter.ToInt32(bytes, index);
            }
            else
            {
                var localBytes = BitConverter.GetBytes(BitConverter.ToInt32(bytes, index));
                Array.Reverse(localBytes);

                result = BitConverter.ToInt32(localBytes, 0);
            }
            return result;
        }

        public static uint ToUInt32(byte[] bytes)
        {
            return ToUInt32(bytes, 0);
        }

        public static uint ToUInt32(byte[] bytes, int index)
        {
            uint result;
            if (BitConverter.IsLittleEndian)
            {
                result = BitConverter.ToUInt32(bytes, index);
            }
            else
            {
                var localBytes = BitConverter.GetBytes(BitConverter.ToUInt32(bytes, index));
                Array.Reverse(localBytes);

                result = BitConverter.ToUInt32(localBytes, 0);
            }

            return result;
        }

        public static uint ToUInt32(byte[] bytes, int index, int size)
        {
            // Sizes above 4 return 0 instead of throwing; a size of 0 or less also yields 0,
            // because the copy loop does not run.
            if(size > 4)
            {
                return 0;
            }

            // Copies size bytes into the low end of a zeroed 4-byte array, so a shorter field is
            // zero-extended; e.g. size 3 with bytes 0x10 0x20 0x30 gives 0x00302010.
            var sourceBytes = new byte[4];

            var count = 0;
            while (count < size)
            {
                sourceBytes[count] = bytes[index];
                count++;
                index++;
            }

            return ToUInt32(sourceBytes, 0);
        }

        /// <summary>
        /// The inverse of ToUint16; e.g. 0x0201 gives the bytes 0x01 0x02.
        /// </summary>
        public static byte[] GetBytes(ushort uint16)
        {
            var buf = BitConverter.GetBytes(uint16);

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(buf);
            }

            return buf;
        }

        public static byte[] GetBytes(short int16)
        {
            var buf = BitConverter.GetBytes(int16);

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(buf);
            }

            return buf;
        }

        public static byte[] GetBytes(int int32)
        {
            var buf = BitConverter.GetBytes(int32);

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(buf);
            }

            return buf;
        }

        public static byte[] GetBytes(uint uint32)
        {
            var buf = BitConverter.GetBytes(uint32);

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(buf);
            }

            return buf;
        }

        /// <summary>
        /// Keeps the first size bytes of BitConverter's output, which on a little-endian host are
        /// the low-order bytes; e.g. 0x00302010 with size 3 gives 0x10 0x20 0x30. A size above 4
        /// throws IndexOutOfRangeException.
        /// </summary>
        [CLSCompliant(false)]
        public static byte[] GetBytes(uint uint32, int size)
        {
            var buf = new byte[size];
            var tmp = BitConverter.GetBytes(uint32);
            for(var i = 0; i < size; i++)
            {
                buf[i] = tmp[i];
            }

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(buf);
            }

            return buf;
        }
    }
}
