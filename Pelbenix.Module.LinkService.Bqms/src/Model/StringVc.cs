/*
 * Holds string voltage, current, ripple and ambient temperature, and derives a state-of-charge
 * text each time Voltage is assigned.
 */
using System;
using System.Globalization;
using Pelbenix.Can;
using Pelbenix.IO;

namespace Pelbenix.Module.LinkService.Bqms.Model
{
    public struct StringVc
    {
        private const double VcFactor = 0.1;

        private double voltage;
        public double current;

        /// <summary>
        /// 스트링 전압(V)
        /// </summary>
        public double Voltage
        {
            get { return voltage; }
            set
            {
                voltage = value;
                // Current is read at the moment Voltage is set, so Current must be assigned first.
                // Changing Current afterwards does not refresh Soc.
                current = Current;
                if (current > 0)
                {
                    Soc = "충전중";
                    return;
                }
                double x = value / 4;
                // With zero current and x outside 12.8 to 12.9, Soc keeps its earlier value.
                if (current == 0)
                {
                    if (x >= 12.8 && x <= 12.9)
                    {
                        Soc = "100%";
                        return;
                    }
                }
                else
                {
                    // A cubic in x, clamped to 0–100. For example, 51.2 V with negative current
                    // gives x of 12.8; the cubic yields about 1.147, times 100 is 114.7, which is
                    // clamped to "100%".
                    double num = Math.Round((0.0525 * Math.Pow(x, 3.0) - 1.6536 * Math.Pow(x, 2.0) + 17.763 * x - 65.394) * 100.0, 1);
                    if (num > 100.0)
                    {
                        num = 100.0;
                    }
                    if (num < 0.0)
                    {
                        num = 0.0;
                    }
                    Soc = num.ToString() + "%";
                }
            }
        }
        /// <summary>
        /// 스트링 전류(A)
        /// </summary>
        public double Current { get; set; }
        /// <summary>
        /// 스트링 리플전류(A)
        /// </summary>
        public double Ripple { get; set; }
        /// <summary>
        /// 주변온도(°C)
        /// </summary>
        public double AmbientTemp { get; set; }
        //SOC
        public string Soc { get; set; }
        /// <summary>
        /// BQMS 전체 전지 정상/이상 코드 
        /// </summary>
        public int FuncCode { get; set; }  // 판별식 Collection id 314  11 함수리턴값을 보고 0x1 FuncCode정상 
        public string ToAmbientTempString()
        {
            // -20 is the value CellModule.SetTemperature substitutes for an unread sensor, so
            // anything within 0.1 of it prints as a dash.
            if (Math.Abs(AmbientTemp - (-20)) < VcFactor)
            {
                return "-";
            }
            return AmbientTemp.ToString(CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return $"{Voltage}V, {Current}A, {Ripple}R, {AmbientTemp}T";
        }
    }
}
