/*
 * Splits a received byte stream into frames, verifies each frame's header and data-block CRCs, and
 * turns the application bytes into DataPack and ResponsePack objects. TryDeserialize first skips
 * to the 0x05 0x64 start pair. It then repeatedly sizes a frame from its length byte, checks the
 * control byte, and hands the frame to CheckCrc, which strips the CRCs into one contiguous data
 * array. GetDataPack walks that array object by object. The out parameter remain reports how many
 * of the counted bytes were left unconsumed, such as an incomplete frame at the tail.
 */
namespace Pelbenix.Dnp
{
    using System;
    using System.Collections.Generic;
    using NLog;

    public static class DnpDeserialize
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns true when at least one pack of either kind was decoded, and both lists are
        /// always non-null. remain starts at size and drops with every byte skipped or consumed, so
        /// after the start scan succeeds it always equals end minus idx.
        /// </summary>
        public static bool TryDeserialize(byte[] buffer, int offset, int size, out List<DataPack> dataPacks, out List<ResponsePack> resPacks, out int remain)
        {
            int idx = offset;
            int end = offset + size;
            dataPacks = new List<DataPack>();
            resPacks = new List<ResponsePack>();
            remain = size;

            // Fewer than 8 bytes cannot hold a frame header, so nothing is scanned and remain
            // stays equal to size.
            if (size < 8)
            {
                return false;
            }

            for (; ; )
            {
                if (buffer[idx] == 0x05 && buffer[idx + 1] == 0x64)
                {
                    break;
                }

                // Stops when no whole start pair is left in the counted bytes; remain is zeroed so
                // the caller discards the scanned garbage.
                if (++idx >= end - 1 || --remain <= 0)
                {
                    remain = 0;
                    return false;
                }
            }

            while (idx < end)
            {
                int offset1 = idx;

                // A frame is at least 10 bytes (start pair, length, control, two addresses, header
                // CRC), so a shorter tail is left counted in remain; true is still returned if
                // earlier frames in this buffer decoded.
                if (remain < 10)
                {
                    log.Trace("need at least 10 bytes but remain {0}", remain);
                    return dataPacks.Count > 0 || resPacks.Count > 0;
                }

                byte lenByte = buffer[offset1 + 2];

                // The length byte counts the control byte and both addresses (5 bytes) plus user
                // data, so a value under 5 cannot describe a frame and the scan moves on by one
                // byte.
                if (lenByte < 5)
                {
                    log.Trace("invalid length byte 0x{0:X2}", lenByte);
                    ++idx;
                    --remain;
                    continue;
                }

                // crcCnt is the number of 16-byte data blocks, each followed by a 2-byte CRC, and
                // packetLen adds the start pair, length byte and header CRC. For lenByte 17 (12
                // data bytes), crcCnt = 11/16 + 1 = 1 and packetLen = 17 + 5 + 2 = 24. For lenByte
                // 22 (17 data bytes), crcCnt = 2 and packetLen = 31.
                int crcCnt = (lenByte - 5 - 1) / 16 + 1;
                int packetLen = lenByte + 5 + crcCnt * 2;

                // An incomplete frame is left in place rather than skipped, so remain still counts
                // it from its first byte.
                if (packetLen > remain)
                {
                    log.Trace("need {0} bytes but remain {1}", packetLen, remain);
                    return dataPacks.Count > 0 || resPacks.Count > 0;
                }

                byte dataLink = buffer[offset1 + 3];
                // Both addresses are read in host byte order, from frame offsets 4 and 6.
                ushort srcAddr = BitConverter.ToUInt16(buffer, offset1 + 4);
                ushort destAddr = BitConverter.ToUInt16(buffer, offset1 + 6);

                // Only frames whose control byte equals DataLinkControl.Remote are decoded; any
                // other frame is passed over one byte at a time rather than by its length.
                if (dataLink != (byte)DataLinkControl.Remote)
                {
                    log.Trace("datalink control 0x{0:X2} is must be 0x44(from remote)", dataLink);
                    ++idx;
                    --remain;
                    continue;
                }

                byte[] dataBuffer;

                // Only one byte is dropped, so a frame that starts inside the rejected span is
                // still reached by later iterations. The header CRC covers the start pair, so each
                // retried position is validated.
                if (!CheckCrc(buffer, offset1, packetLen, out dataBuffer))
                {
                    log.Trace("CRC Error: {0}", BitConverter.ToString(buffer, offset1, packetLen));
                    ++idx;
                    --remain;
                    continue;
                }

                // The frame is consumed before its application bytes are inspected, so a frame
                // with unusable contents is still dropped whole.
                idx += packetLen;
                remain = remain - packetLen;

                if (dataBuffer.Length < 3)
                {
                    log.Trace("application data too short: {0} bytes", dataBuffer.Length);
                    continue;
                }

                {
                    int offset2 = 0;
                    byte appCtl = dataBuffer[offset2++];
                    byte appFunc = dataBuffer[offset2++];
                    byte ints1 = dataBuffer[offset2++];

                    // When ints1 is 0x81 or 0x82, the two bytes after it are skipped before object
                    // parsing starts; otherwise objects begin right after the third byte.
                    if (ints1 == 0x81 || ints1 == 0x82)
                    {
                        offset2 += 2;
                    }

                    // A 0xF1 function byte yields a ResponsePack carrying the frame's addresses
                    // even if its object data fails to parse, and its DataPack is marked
                    // MeasuringData. Other function values leave Type at its default, ReadData.
                    if (appFunc == 0xF1)
                    {
                        resPacks.Add(new ResponsePack { SrcAddr = srcAddr, DestAddr = destAddr });

                        DataPack dataPack = GetDataPack(dataBuffer, offset2);

                        if (dataPack != null)
                        {
                            dataPack.Type = DataPackType.MeasuringData;
                            dataPacks.Add(dataPack);
                        }

                        continue;
                    }

                    DataPack dataPack2 = GetDataPack(dataBuffer, offset2);

                    if (dataPack2 != null)
                    {
                        dataPacks.Add(dataPack2);
                    }
                }
            }

            return dataPacks.Count > 0 || resPacks.Count > 0;
        }

        /// <summary>
        /// Returns the frame's user data with every CRC removed. The layout checked is a 10-byte
        /// header whose last two bytes are its CRC, then full 18-byte blocks (16 data plus 2 CRC),
        /// then a final block of size2 bytes whose last two are its CRC. For packetLen 31, the
        /// header leaves 21, one full block leaves 3, and the last block yields 1 data byte, 17 in
        /// all.
        /// </summary>
        static bool CheckCrc(byte[] buffer, int offset, int size, out byte[] dataBuffer)
        {
            int idx = offset;
            int size2 = size;

            if (!DnpCrc.CheckCrc(buffer, idx, 10))
            {
                log.Trace("head crc error");
                dataBuffer = null;
                return false;
            }

            idx += 10;
            size2 -= 10;

            List<byte> dataBuffers = new List<byte>();

            // The test is strictly greater than 18, so a final block of exactly 16 data bytes goes
            // to the last-block path below, which checks and copies it the same way.
            while (size2 > 18)
            {
                if (!DnpCrc.CheckCrc(buffer, idx, 18))
                {
                    log.Trace("data crc error");
                    dataBuffer = null;
                    return false;
                }

                for (int i = 0; i < 16; i++)
                {
                    dataBuffers.Add(buffer[idx++]);
                }

                idx += 2;
                size2 -= 18;
            }

            if (!DnpCrc.CheckCrc(buffer, idx, size2) &&
                !DnpCrc.CheckCrc(buffer, idx, size2))
            {
                log.Trace("last data crc error");
                dataBuffer = null;
                return false;
            }

            // size2 - 2 leaves out the trailing CRC of the last block.
            for (int i = 0; i < size2 - 2; i++)
            {
                dataBuffers.Add(buffer[idx++]);
            }

            dataBuffer = dataBuffers.ToArray();
            return true;
        }

        /// <summary>
        /// Reads object headers of object, variation and qualifier bytes until the array ends. It
        /// returns null on truncation, or on any object 0x1E whose variation and qualifier pair is
        /// not 3/0 or 4/0, so one unreadable object discards the whole pack. If offset already
        /// equals the length, an empty but non-null pack is returned and the caller adds it.
        /// </summary>
        static DataPack GetDataPack(byte[] dataBuffer, int offset)
        {
            int offset2 = offset;
            DataPack dataPack = new DataPack();

            while (dataBuffer.Length > offset2)
            {
                if (dataBuffer.Length - offset2 < 3)
                {
                    log.Trace("object header truncated at {0}", offset2);
                    return null;
                }

                byte objV = dataBuffer[offset2++];
                byte varV = dataBuffer[offset2++];
                byte qlfV = dataBuffer[offset2++];

                if (objV == 0x1E)
                {
                    if (dataBuffer.Length - offset2 < 2)
                    {
                        log.Trace("object range truncated at {0}", offset2);
                        return null;
                    }

                    // start and end are single-byte indexes with end inclusive; end below start
                    // gives count 0, and the loops below do not run. CellNo is the index plus one,
                    // so index 255 wraps to CellNo 0.
                    byte start = dataBuffer[offset2++];
                    byte end = dataBuffer[offset2++];
                    int count = end >= start ? end - start + 1 : 0;

                    if (varV == 0x3 && qlfV == 0x0)
                    {
                        // Each index takes 4 bytes, so range 0-3 needs 16 bytes after the range
                        // pair; a raw value of 1500 becomes 1.5.
                        if (count * 4 > dataBuffer.Length - offset2)
                        {
                            log.Trace("range {0}-{1} exceeds data length {2}", start, end, dataBuffer.Length);
                            return null;
                        }

                        for (int cell = start; cell <= end; cell++)
                        {
                            double resist = BitConverter.ToUInt32(dataBuffer, offset2) * 0.001;
                            offset2 += 4;

                            dataPack.Datas.Add(new CellData { CellNo = (byte)(cell + 1), DataType = DataType.CellResistance, Value = resist });
                        }
                    }
                    else if (varV == 0x4 && qlfV == 0x0)
                    {
                        // Each index takes 2 bytes. Indexes 0 and 1 are cell voltages (CellNo 1
                        // and 2), index 2 is the total voltage, and index 3 is a signed
                        // temperature scaled by 0.1, so raw -25 gives -2.5. Indexes above 3 still
                        // consume their 2 bytes but add nothing.
                        if (count * 2 > dataBuffer.Length - offset2)
                        {
                            log.Trace("range {0}-{1} exceeds data length {2}", start, end, dataBuffer.Length);
                            return null;
                        }

                        for (int cell = start; cell <= end; cell++)
                        {
                            if (cell <= 1)
                            {
                                ushort volt = BitConverter.ToUInt16(dataBuffer, offset2);
                                dataPack.Datas.Add(new CellData { CellNo = (byte)(cell + 1), DataType = DataType.CellVoltage, Value = volt * 0.001 });
                            }
                            else if (cell == 2)
                            {
                                ushort volt = BitConverter.ToUInt16(dataBuffer, offset2);
                                dataPack.Datas.Add(new CellData { CellNo = 0, DataType = DataType.TotalVoltage, Value = volt * 0.001 });
                            }
                            else if (cell == 3)
                            {
                                short temp = BitConverter.ToInt16(dataBuffer, offset2);
                                dataPack.Datas.Add(new CellData { CellNo = 0, DataType = DataType.AmbientTemp, Value = temp * 0.1 });
                            }

                            offset2 += 2;
                        }
                    }
                    else
                    {
                        log.Trace("obj/Var/Qualifier [{0:X2} {1:X2} {2:X2}] - 처리할 수 없음.", objV, varV, qlfV);
                        return null;
                    }
                }
            }

            return dataPack;
        }
    }
}
