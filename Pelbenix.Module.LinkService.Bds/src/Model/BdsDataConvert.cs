/*
 * Converts between raw device integers and scaled measurement values, with a fixed factor for each
 * quantity. DC values use 0.1, cell voltage 0.001, resistance 0.00001, and temperature 0.5 with a
 * -20 offset. Each Get...Value method scales and rounds a raw integer. Each Get...Bytes method
 * reverses the scaling and packs the result with LittleEndian.GetBytes.
 */
using Pelbenix.Bms.Util;
using System;

namespace Pelbenix.Module.LinkService.Bds.Model
{
    class BdsDataConvert
    {
        internal static double GetDCValue(UInt16 src)
        {
            // Example: raw 1234 becomes 123.4.
            return Math.Round(Convert.ToDouble(src) * 0.1, 1);
        }

        internal static double GetDCValue(Int16 src)
        {
            return Math.Round(Convert.ToDouble(src) * 0.1, 1);
        }

        internal static byte[] GetUnsignDCBytes(double value)
        {
            value = value * 10;
            // Convert.ToUInt16 rounds to the nearest integer and throws OverflowException outside
            // 0 to 65535, so the usable range is 0 to 6553.5.
            return LittleEndian.GetBytes(Convert.ToUInt16(value));
        }

        internal static byte[] GetSignDCBytes(double value)
        {
            value = value * 10;
            // The signed variant accepts -3276.8 to 3276.7; anything outside that range throws
            // OverflowException.
            return LittleEndian.GetBytes(Convert.ToInt16(value));
        }

        internal static double GetVoltValue(UInt16 src)
        {
            // Example: raw 2150 becomes 2.15.
            return Math.Round(Convert.ToDouble(src) * 0.001, 2);
        }

        internal static byte[] GetVoltageBytes(double value)
        {
            value = value * 1000;
            return LittleEndian.GetBytes(Convert.ToUInt16(value));
        }

        internal static double GetResistanceValue(uint src)
        {
            // Example: raw 123456 becomes 1.235 after rounding to three places.
            return Math.Round(Convert.ToDouble(src) * 0.00001, 3);
        }

        internal static byte[] GetResistanceBytes(double value)
        {
            value = value * 100000;
            return LittleEndian.GetBytes(Convert.ToUInt32(value));
        }

        internal static double GetTempValue(byte src)
        {
            // A byte spans -20.0 to 107.5 in half-degree steps; for example, raw 90 becomes 25.0.
            return Math.Round((Convert.ToDouble(src) * 0.5) - 20, 1);
        }

        internal static byte GetTempBytes(double value)
        {
            // This inverts GetTempValue: 25.0 becomes 45, then 90. Values below -20 or above 107.5
            // throw OverflowException in Convert.ToByte.
            value = value + 20;
            value = value * 2;
            return Convert.ToByte(value);
        }
    }
}
