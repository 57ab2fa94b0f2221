/*
 * Turns raw integer readings into scaled doubles. DC and temperature are in tenths with one
 * decimal, voltage is in thousandths with two decimals, and resistance is in thousandths with
 * three decimals. For example, GetVolt(3457) gives 3.457, which rounds to 3.46.
 */
using System;

namespace Pelbenix.Module.LinkService.Ipqms.Model
{
    class IpqmsDataConverter
    {
        internal static double GetDc <T>(T src)
        {
            return Math.Round(Convert.ToDouble(src) * 0.1, 1);
        }
        public static double GetVolt <T>(T src)
        {
            return Math.Round(Convert.ToDouble(src) * 0.001, 2);
        }
        public static double GetResistance <T>(T src)
        {
            return Math.Round(Convert.ToDouble(src) * 0.001, 3);
        }
        public static double GetTemperature <T>(T src)
        {
            return Math.Round(Convert.ToDouble(src) * 0.1, 1);
        }

    }
}
