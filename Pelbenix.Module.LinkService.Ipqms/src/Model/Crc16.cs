namespace Pelbenix.Module.LinkService.Ipqms.Model
{
    /// <summary>
    /// CRC of an IPQMS frame, computed over the length-prefixed PDU (length, protocol, payload).
    /// No device specification is at hand, so the standard CRC-16/MODBUS is used: reflected
    /// polynomial 0xA001, initial value 0xFFFF, low byte sent first.
    /// </summary>
    public static class Crc16
    {
        public static byte[] MakeCRC(byte[] pdu)
        {
            return MakeCRC(pdu, 0, pdu.Length);
        }

        public static byte[] MakeCRC(byte[] src, int offset, int size)
        {
            ushort crc = 0xFFFF;

            for (var i = offset; i < offset + size; i++)
            {
                crc ^= src[i];

                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }

            return new[] { (byte)crc, (byte)(crc >> 8) };
        }
    }
}
