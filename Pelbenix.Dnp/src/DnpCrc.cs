/*
 * Computes the 16-bit CRC carried by frame headers and data blocks. The static constructor fills a
 * 256-entry lookup table once, before MakeCrc or CheckCrc can run. MakeCrc runs each byte through
 * that table and returns the complemented register. CheckCrc recomputes the CRC over all but the
 * last two bytes of a block and compares it with those two bytes.
 */
namespace Pelbenix.Dnp
{
    using System;

    public static class DnpCrc
    {
        #region Constant and Read-only Fields
        const ushort DnpKey = 0xA6BC;
        static readonly ushort[] DnpCrcTable;
        #endregion

        #region Constructors
        static DnpCrc()
        {
            DnpCrcTable = new ushort[256];
            Init_DnpCrcTable();
        }
        #endregion

        #region Methods

        #region Methods - Init_DnpCrcTable
        static void Init_DnpCrcTable()
        {
            for (int i = 0; i < DnpCrcTable.Length; i++)
            {
                ushort crc = 0;
                ushort c = (ushort)i;

                for (int j = 0; j < 8; j++)
                {
                    // Bits are taken lowest first and the register shifts right, so entry i is the
                    // register after folding byte value i in from zero; entry 0 stays 0.
                    if (((crc ^ c) & 0x0001) != 0)
                    {
                        crc = (ushort)((crc >> 1) ^ DnpKey);
                    }
                    else
                    {
                        crc >>= 1;
                    }

                    c >>= 1;
                }

                DnpCrcTable[i] = crc;
            }
        }
        #endregion

        #region Methods - MakeCrc
        public static ushort MakeCrc(byte[] src, int offset, int size)
        {
            ushort crc = 0;

            for (int i = offset, j = offset + size; i < j; i++)
            {
                byte b = src[i];

                crc = (ushort)((crc >> 8) ^ DnpCrcTable[(crc ^ b) & 0xFF]);
            }

            return (ushort)~crc;
        }
        #endregion

        #region Methods - CheckCrc
        public static bool CheckCrc(byte[] src, int offset, int size)
        {
            ushort calc = MakeCrc(src, offset, size - 2);
            // The stored CRC is read in host byte order, matching how DnpSerialize writes it with
            // BitConverter.GetBytes.
            ushort recv = BitConverter.ToUInt16(src, offset + size - 2);
            return calc == recv;
        }
        #endregion

        #endregion
    }
}
