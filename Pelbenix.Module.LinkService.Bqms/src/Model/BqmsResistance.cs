using System;
using System.Globalization;

namespace Pelbenix.Module.LinkService.Bqms.Model
{
    public struct BqmsResistance
    {
        /// <summary>
        /// Same scale as CellModule.VoltFactor, which is what the resistance decoding actually
        /// uses.
        /// </summary>
        public const double ResistFactor = 0.001; //           # 전지의 내부저항= Data[Byte] * 0.001 | 고정저항 개별 값 = Data[Byte] * 0.001
        public const double CorrectFactor = 0.01; //              # Module rst correction값 : outoput *0.01 rsc보정출력*0.01

        /// <summary>
        /// 채널 번호
        /// </summary>
        public byte Channel { get; set; }

        /// <summary>
        /// 저항 값
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// 저항 보정값
        /// </summary>
        public double Correction { get; set; }

        public int? MeasuringResistanceKeyValue { get; set; }

        public string ToResistString()
        {
            // 100 is the overflow value set by CellModule.SetResistance, compared with a tolerance
            // because it is a double.
            if (Math.Abs(Value - 100) < ResistFactor)
            {
                return "O.F";
            }
            return Value.ToString(CultureInfo.InvariantCulture);
        }

        public string ToCorrectString()
        {
            return Correction.ToString(CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return $"Bqms Resi [ch: {Channel} : {Value}";
        }
    }
}
