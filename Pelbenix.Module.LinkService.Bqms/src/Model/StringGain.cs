/*
 * Converts the string gain frame (flag, voltage gain, current gain and current offset) between CAN
 * buffers and this struct. Read decodes into an existing value and reports whether it changed.
 * Write builds the outgoing frame under a fixed CAN ID, using the same byte order.
 */
using System;
using System.Globalization;
using Pelbenix.Can;
using Pelbenix.IO;

namespace Pelbenix.Module.LinkService.Bqms.Model
{
    public struct StringGain
    {
        public byte Cocflag { get; set; }
        public byte VoltageGain { get; set; }
        public byte CurrentGain { get; set; }
        public double CurrentOffset { get; set; }

        public string ToVoltageGainString()
        {
            return VoltageGain.ToString(CultureInfo.InvariantCulture);
        }

        public string ToCurrentGainString()
        {
            return CurrentGain.ToString(CultureInfo.InvariantCulture);
        }

        public string ToCurrrentOffsetString()
        {
            return CurrentOffset.ToString(CultureInfo.InvariantCulture);
        }
        #region SoundReady
        //BQMS -> BMS임 ID = 1101216 ~ 1101543 (111)[CCU에서 Convert된 BQMS voltage Gain 값, CCU에 BQMC COMMUNICATOR 실행중
        //voltage gain 리드 명령어 전달함(BQMS->CCU->BQMC->)(BMS에서 보내줌)
        #endregion
        public static bool Read(CanBuffer buffer, ref StringGain value)
        {
            byte voltageBefore = value.VoltageGain;
            byte currentBefore = value.CurrentGain;
            double currentOffsetBefore = value.CurrentOffset;

            using (var reader = buffer.GetReader())
            {
                value.Cocflag = reader.ReadByte();
                value.VoltageGain = reader.ReadByte();
                value.CurrentGain = reader.ReadByte();
                // The offset is a signed byte in tenths, so 0xFB reads as -5 and becomes -0.5.
                value.CurrentOffset = reader.ReadSByte() * 0.1;
            }

            // Cocflag is not compared, so a frame that differs only in that byte returns false.
            // Because offsets move in 0.1 steps, the 0.01 tolerance catches any one-step change.
            return value.VoltageGain != voltageBefore ||
                   value.CurrentGain != currentBefore ||
                   Math.Abs(value.CurrentOffset - currentOffsetBefore) > 0.01;
        }

        public static void Write(CanBuffer buffer, StringGain value)
        {
            buffer.CanID = BqmsSendId.GET_STRING_GAIN;
            using (var writer = buffer.GetWriter())
            {
                writer.Write(value.Cocflag);
                writer.Write(value.VoltageGain);
                writer.Write(value.CurrentGain);
                // Multiplying by 10 and casting truncates toward zero, so -0.55 is sent as -5. The
                // result is not checked against the sbyte range.
                writer.Write((sbyte)(value.CurrentOffset * 10));
            }
        }
    }
}
