/*
 * Decodes and encodes the test-mode frames that carry per-channel measurement pairs for a cell
 * module. GetChannel peeks at the channel so CellModule.SetCellGain can pick the stored struct.
 * Parse then fills either the impedance pair or the phase/resistance pair, depending on the
 * section byte, so one struct gathers both halves over two frames.
 */
using Pelbenix.Can;
using Pelbenix.IO;

namespace Pelbenix.Module.LinkService.Bqms.Model
{
    public struct BqmsTestData
    {
        public const byte M300 = 0x1;
        public const byte M6000 = 0x2;
        public const byte SECTION1 = 0x01;
        public const byte SECTION2 = 0xFF;

        /// <summary>
        /// 채널 번호
        /// </summary>
        public byte Channel { get; set; }

        /// <summary>
        /// 파형 장치 Gain
        /// </summary>
        public byte Gain { get; set; }

        public double ImpVoltage { get; set; }
        public double ImpCurrent { get; set; }

        public double Phase { get; set; }
        public double Resistance { get; set; }
        #region SoundReady
        //CanBuffer의 2번째 바이트 상위 4비트를 반환함
        #endregion
        public static byte GetChannel(CanBuffer buffer)
        {
            // Reads byte 1 straight from the buffer, without a reader, and keeps its high nibble.
            // A byte of 0x23 gives channel 2, and any value from 0 to 15 can come back.
            return (byte)((buffer[1] >> 4) & 0xF);
        }
        #region SoundReady
        //cell gain 측정 데이터 수신시 이 파일의 로직을 수행함
        #endregion
        public static void Parse(CanBuffer buffer, ref BqmsTestData value)
        {
            using (var reader = buffer.GetReader())
            {
                byte section = reader.ReadByte();
                byte tmp = reader.ReadByte();
                value.Channel = (byte)((tmp >> 4) & 0xF);
                value.Gain = (byte)(tmp & 0xF);
                // Two raw 24-bit values follow, each scaled by 0.001, so 1500 becomes 1.5. A
                // section byte that matches neither constant leaves all four measurement fields as
                // they were.
                if (section == SECTION1)
                {
                    value.ImpVoltage = reader.ReadInt24() * CellModule.VoltFactor;
                    value.ImpCurrent = reader.ReadInt24() * CellModule.VoltFactor;
                }
                else if (section == SECTION2)
                {
                    value.Phase = reader.ReadInt24() * CellModule.VoltFactor;
                    value.Resistance = reader.ReadInt24() * CellModule.VoltFactor;
                }
            }
        }

        public static void Write(CanBuffer buffer, BqmsTestData value, int module, int section)
        {
            using (var writer = buffer.GetWriter())
            {
                // Only the two 24-bit values are written, each multiplied by 1000 and truncated
                // toward zero. No section or channel/gain byte comes before them.
                buffer.CanID = BqmsReceiveId.GET_TEST_MODE_MASK + module;

                if (section == SECTION1)
                {
                    writer.WriteInt24((int)(value.ImpVoltage * 1000));
                    writer.WriteInt24((int)(value.ImpCurrent * 1000));
                }
                else if (section == SECTION2)
                {
                    writer.WriteInt24((int)(value.Phase * 1000));
                    writer.WriteInt24((int)(value.Resistance * 1000));
                }
            }
        }
    }
}
