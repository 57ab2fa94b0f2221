/*
 * Wraps a received byte buffer and reads little-endian integers, byte slices and six-byte device
 * timestamps at given offsets, handing number decoding to LittleEndian. The constructor keeps the
 * array itself rather than a copy, so ToBuffer returns that same array and later changes to it
 * show through every reader.
 */
namespace Pelbenix.Bms.Util
{
    public class BufferParsingHelper
    {
        private byte[] _source;

        public BufferParsingHelper(byte[] buffer)
        {
            _source = buffer;
        }

        public byte this[int index]
        {
            get
            {
                return _source[index];
            }
        }

        public ushort GetUint16(int index)
        {
            return LittleEndian.ToUint16(_source, index);
        }

        public short GetInt16(int index)
        {
            return LittleEndian.ToInt16(_source, index);
        }

        public uint GetUint32(int index, int size)
        {
            return LittleEndian.ToUInt32(_source, index, size);
        }

        public byte[] GetBytes(int index, int size)
        {
            // Copies size bytes starting at index; reading past the end of the source throws
            // IndexOutOfRangeException, and size 0 yields an empty array.
            var buf = new byte[size];

            var count = 0;
            while(count < size)
            {
                buf[count] = _source[index];
                count++;
                index++;
            }

            return buf;
        }

        public DeviceTime GetDeviceTime(int index)
        {
            return new DeviceTime(GetBytes(index, 6));
        }

        public int Length
        {
            get
            {
                return _source.Length;
            }
        }

        public byte[] ToBuffer()
        {
            return _source;
        }
    }
}
