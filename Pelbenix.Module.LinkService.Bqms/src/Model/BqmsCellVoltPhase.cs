using Pelbenix.Can;
using System;
using System.Globalization;
using Pelbenix.IO;

namespace Pelbenix.Module.LinkService.Bqms.Model
{
    /// <summary>
    /// Cell voltage phase settings; Offset and Phase use 0.001 steps on the wire.
    /// </summary>
    public struct BqmsCellVoltPhase
    {
        public byte Cocflag { get; set; }
        public double Offset { get; set; }
        public double Phase { get; set; }
        public string ToOffsetString()
        {
            return Offset.ToString(CultureInfo.InvariantCulture);
        }

        public string ToPhaseString()
        {
            return Phase.ToString(CultureInfo.InvariantCulture);
        }
        #region SoundReady
        /// <summary>
        /// 지정된 버퍼를 <see cref="BqmsCellVoltPhase"/> 개체로 변환합니다.
        /// </summary>
        /// <param name="buffer">CAN 버퍼</param>
        /// <param name="value">BqmsCellVoltPhase 개체</param>
        //refers to the BQMS in 0x13000 (77824) Voltphase Setting value     취득 
        #endregion
        public static void Parse(CanBuffer buffer, ref BqmsCellVoltPhase value)
        {
            // Byte layout is 1 byte flag, then a signed 16-bit offset, then a signed 24-bit phase.
            using (var reader = buffer.GetReader())
            {
                value.Cocflag = reader.ReadByte();
                value.Offset = reader.ReadInt16() * CellModule.VoltFactor;
                value.Phase = reader.ReadInt24() * CellModule.VoltFactor;
            }
        }
        #region SoundReady
        /// <summary>
        /// <see cref="BqmsCellVoltPhase"/>을 CAN 버퍼로 변환합니다.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="value"></param>
        //module ID(CAN ID 0x13000 VoltPhase Setting value)값으로 Voltphase 값 전송(취득) transmit to the BQMS    
        #endregion
        public static void Write(CanBuffer buffer, BqmsCellVoltPhase value, int moduleNo)
        {
            // The module number is added to the base ID: module 2 gives 0x13002.
            buffer.CanID = BqmsReceiveId.CELL_VOLT_PHASE + moduleNo;
            using (var writer = buffer.GetWriter())
            {
                writer.Write(value.Cocflag);
                // Multiplying by 1000 reverses the 0.001 scale used by Parse; the cast truncates,
                // so 1.2345 is sent as 1234.
                writer.Write((short)(value.Offset * 1000));
                writer.WriteInt24((int)(value.Phase * 1000));
            }
        }
        #region SoundReady
        //module ID(CAN ID 1126400)값으로 Voltphase 값 전송(취득)  从BQMS上发出的Frame : VoltLatchReqNo + moduleNo Data[Byte] 0-데이터 송신요구 1-명령어(구성)
        #endregion
        public static CanBuffer GetRequestCanBuffer(int moduleNo)
        {
            // Byte 0 = 0 asks the module to send its current setting; the other overload sends 1
            // with values to apply.
            var buffer = new CanBuffer
            {
                CanID = BqmsSendId.VOLT_PHASE_MASK + moduleNo,
                [0] = 0x0
            };
            return buffer;
        }
        #region SoundReady
        //在 module ID (CAN ID 1126400)的值上传送Voltphase值（采集）
        //module ID(CAN ID 1126400)값으로 Voltphase 값 전송(취득) 
        #endregion
        public static CanBuffer GetRequestCanBuffer(int moduleNo, double offset, double phase)
        {
            // Same ID as the read request; the leading 0x1 marks this frame as a command carrying
            // values.
            var buffer = new CanBuffer { CanID = BqmsSendId.VOLT_PHASE_MASK + moduleNo };
            using (var writer = buffer.GetWriter())
            {
                writer.Write((byte)0x1);
                writer.Write((short)(offset * 1000));
                writer.WriteInt24((int)(phase * 1000));
            }
            return buffer;
        }
    }
}
