/*
 * Builds request and response frames. Each public method pairs an 8-byte header with a fixed
 * application data block, and GetResult appends a CRC after each part using DnpCrc.MakeCrc.
 * GetHeader writes control byte 0xC4 with a caller-chosen length byte, while GetUudHeader writes
 * 0x44 with a fixed length of 10. In every method here the length byte equals 5 plus the data
 * block size, which is how DnpDeserialize sizes frames.
 */
namespace Pelbenix.Dnp
{
    using System;
    using System.Collections.Generic;

    public static class DnpSerialize
    {
        public static byte[] GetRequestClass0(ushort srcNodeAddr, ushort destNodeAddr, byte appCtl)
        {
            // Length 11 is 5 for control and addresses plus the 6 data bytes, so the whole frame
            // is 8 + 2 + 6 + 2 = 18 bytes.
            byte[] header = GetHeader(srcNodeAddr, destNodeAddr, 11);

            byte[] dataBytes = new byte[]
            {
                0xC1,   /* Application Control (1) */
                appCtl, /* FIR/FIN ... (1) */
                0x01,   /* Application Function (1) */
                0x3C,   /* Object (1) */
                0x01,   /* Variation (1) */
                0x06,   /* Qualifier (1) */
            };

            return GetResult(header, dataBytes);
        }

        public static byte[] GetRequestResistAll(ushort srcNodeAddr, ushort destNodeAddr, byte appCtl)
        {
            byte[] header = GetHeader(srcNodeAddr, destNodeAddr, 11);

            byte[] dataBytes = new byte[]
            {
                0xC1,   /* Application Control (1) */
                appCtl, /* FIR/FIN ... (1) */
                0x01,   /* Application Function (1) */
                0x1E,   /* Object (1) */
                0x03,   /* Variation (1) */
                0x06,   /* Qualifier (1) */
            };

            return GetResult(header, dataBytes);
        }

        public static byte[] GetRequestResistance(ushort srcNodeAddr, ushort destNodeAddr, byte appCtl, byte cellNo)
        {
            // Length 13 covers the two extra range bytes: 5 + 8.
            byte[] header = GetHeader(srcNodeAddr, destNodeAddr, 13);
            // cellNo is 1-based. It is sent as a 0-based index twice, as the start and end of a
            // one-element range with qualifier 0x00, which is the form GetDataPack reads and maps
            // back by adding 1. cellNo 0 wraps to index 255.
            byte cellNo2 = (byte)(cellNo - 1);

            byte[] dataBytes = new byte[]
            {
                0xC1,   /* Application Control (1) */
                appCtl, /* FIR/FIN ... (1) */
                0x01,   /* Application Function (1) */
                0x1E,   /* Object (1) */
                0x03,   /* Variation (1) */
                0x00,   /* Qualifier (1) */
                cellNo2, cellNo2,
            };

            return GetResult(header, dataBytes);
        }

        public static byte[] GetRequestVoltTempAll(ushort srcNodeAddr, ushort destNodeAddr, byte appCtl)
        {
            byte[] header = GetHeader(srcNodeAddr, destNodeAddr, 11);

            byte[] dataBytes = new byte[]
            {
                0xC1,   /* Application Control (1) */
                appCtl, /* FIR/FIN ... (1) */
                0x01,   /* Application Function (1) */
                0x1E,   /* Object (1) */
                0x04,   /* Variation (1) */
                0x06,   /* Qualifier (1) */
            };

            return GetResult(header, dataBytes);
        }

        public static byte[] GetRequestStartMeasureResistance(ushort srcNodeAddr, ushort destNodeAddr, byte appCtl)
        {
            byte[] header = GetHeader(srcNodeAddr, destNodeAddr, 11);

            byte[] dataBytes = new byte[]
            {
                0xC1,   /* Application Control (1) */
                appCtl, /* FIR/FIN ... (1) */
                0x11,   /* Application Function (1) */
                0x5A,   /* Object (1) */
                0x01,   /* Variation (1) */
                0x06,   /* Qualifier (1) */
            };

            return GetResult(header, dataBytes);
        }

        public static byte[] GetResponseUnsolicitedMsg(ushort srcNodeAddr, ushort destNodeAddr)
        {
            // Length 8 is 5 plus the 3 data bytes; unlike the requests, this block has no function
            // or object bytes.
            byte[] header = GetHeader(srcNodeAddr, destNodeAddr, 8);

            byte[] dataBytes = new byte[]
            {
                0xC1,   /* Application Control (1) */
                0xD1,   /* FIR/FIN ... (1) */
                0x00,   /* Internal Indication LSB(1) */
            };

            return GetResult(header, dataBytes);
        }

        public static byte[] GetInvalidFunc(ushort srcNodeAddr, ushort destNodeAddr, byte requestAppCtl)
        {
            // Uses control byte 0x44 and a fixed length of 10, which matches the 5-byte data block
            // below.
            byte[] header = GetUudHeader(srcNodeAddr, destNodeAddr);

            byte[] dataBytes = new byte[]
            {
                0xC1,   /* Application Control (1) */
                requestAppCtl, /* FIR/FIN ... (1) */
                0x81,   /* Application Function (1) */
                0x00,   /* Internal Indication LSB(1) */
                0x01,   /* Internal Indication LSB(1) */
            };

            return GetResult(header, dataBytes);
        }

        /// <summary>
        /// Builds the same frame as GetInvalidFunc except for the last data byte, 0x02 instead of
        /// 0x01; requestAppCtl is echoed into the second data byte.
        /// </summary>
        public static byte[] GetInvaildObj(ushort srcNodeAddr, ushort destNodeAddr, byte requestAppCtl)
        {
            byte[] header = GetUudHeader(srcNodeAddr, destNodeAddr);

            byte[] dataBytes = new byte[]
            {
                0xC1,   /* Application Control (1) */
                requestAppCtl, /* FIR/FIN ... (1) */
                0x81,   /* Application Function (1) */
                0x00,   /* Internal Indication LSB(1) */
                0x02,   /* Internal Indication LSB(1) */
            };

            return GetResult(header, dataBytes);
        }

        /// <summary>
        /// The length byte is written as given, so callers must set it to 5 plus their data length.
        /// Addresses go out destination first at offsets 4-5, then source at 6-7, each in host byte
        /// order from BitConverter.GetBytes.
        /// </summary>
        static byte[] GetHeader(ushort srcNodeAddr, ushort destNodeAddr, byte size)
        {
            byte[] srcNodeAddrBytes = BitConverter.GetBytes(srcNodeAddr);
            byte[] destNodeAddrBytes = BitConverter.GetBytes(destNodeAddr);

            return new byte[]
            {
                0x05,   /* start (0x05 0x64) */
                0x64,   /* start (0x05 0x64) */
                size,   /* byte count(1) */
                0xC4,   /* control(1) */
                destNodeAddrBytes[0],   /* destination node addr(2) */
                destNodeAddrBytes[1],   /* destination node addr(2) */
                srcNodeAddrBytes[0],   /* source node addr(2) */
                srcNodeAddrBytes[1],   /* source node addr(2) */
            };
        }

        static byte[] GetUudHeader(ushort srcNodeAddr, ushort destNodeAddr)
        {
            byte[] srcNodeAddrBytes = BitConverter.GetBytes(srcNodeAddr);
            byte[] destNodeAddrBytes = BitConverter.GetBytes(destNodeAddr);

            return new byte[]
            {
                0x05,   /* start (0x05 0x64) */
                0x64,   /* start (0x05 0x64) */
                0x0A,   /* byte count(1) */
                0x44,   /* control(1) */
                destNodeAddrBytes[0],   /* destination node addr(2) */
                destNodeAddrBytes[1],   /* destination node addr(2) */
                srcNodeAddrBytes[0],   /* source node addr(2) */
                srcNodeAddrBytes[1],   /* source node addr(2) */
            };
        }

        /// <summary>
        /// The frame is header, header CRC, data, then data CRC. Only one CRC follows the data,
        /// which fits the 16-byte block layout DnpDeserialize expects only while dataBytes is at
        /// most 16 bytes; the callers here pass 3 to 8.
        /// </summary>
        static byte[] GetResult(byte[] headerBytes, byte[] dataBytes)
        {
            // The CRC bytes come from BitConverter.GetBytes in host byte order, the same order
            // DnpCrc.CheckCrc reads them back with BitConverter.ToUInt16.
            byte[] headerCrc = BitConverter.GetBytes(DnpCrc.MakeCrc(headerBytes, 0, headerBytes.Length));
            byte[] dataCrc = BitConverter.GetBytes(DnpCrc.MakeCrc(dataBytes, 0, dataBytes.Length));

            List<byte> result = new List<byte>();

            result.AddRange(headerBytes);
            result.AddRange(headerCrc);
            result.AddRange(dataBytes);
            result.AddRange(dataCrc);

            return result.ToArray();
        }
    }
}
