/*
 * Decodes one cell's 8-byte little-endian entry into voltage, resistance and temperature held as
 * doubles. V2RecordDataUnit builds one of these per cell and steps its offset by BufferSize. The
 * private byte helpers reverse each scaling.
 */
using System;
using Pelbenix.Bms.Util;

namespace Pelbenix.Module.LinkService.Ipqms.Model
{
    public class V2RecordCellDataUnit
    {
        /// <summary>
        /// The entry is 8 bytes: 2 for voltage, 4 for resistance and 2 for temperature, which
        /// matches what the constructor reads.
        /// </summary>
        public static int BufferSize = 8;

        double _voltage;
        double _resistance;
        double _temperature;

        public double Voltage
        {
            get { return _voltage; }
            set { _voltage = value; }
        }

        public double Resistance
        {
            get { return _resistance; }
            set { _resistance = value; }
        }

        public double Temperature
        {
            get { return _temperature; }
            set { _temperature = value; }
        }

        public V2RecordCellDataUnit()
        {
        }

        /// <summary>
        /// Needs 8 bytes at startIndex: a ushort voltage in thousandths, then a uint resistance in
        /// thousandths, then a signed short temperature in tenths.
        /// </summary>
        public V2RecordCellDataUnit(byte[] src, int startIndex)
        {
            Voltage = GetVoltageValue(LittleEndian.ToUint16(src, startIndex));
            startIndex += 2;
            Resistance = GetResistanceValue(LittleEndian.ToUInt32(src, startIndex));
            startIndex += 4;
            Temperature = GetTempValue(LittleEndian.ToInt16(src, startIndex));
        }

        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append(" v").Append(Voltage);
            builder.Append(" r").Append(Resistance);
            builder.Append(" t").Append(Temperature);

            return builder.ToString();
        }

        #region

        /// <summary>
        /// For example, a raw 3457 gives 3.457, which rounds to 3.46.
        /// </summary>
        private double GetVoltageValue(ushort src)
        {
            return Math.Round(Convert.ToDouble(src) * 0.001, 2);
        }

        /// <summary>
        /// Reverses GetVoltageValue, so 3.46 gives 3460. Convert.ToUInt16 rounds and throws
        /// OverflowException outside 0 to 65535.
        /// </summary>
        private byte[] GetVoltageBytes(double value)
        {
            value *= 1000; ;
            return LittleEndian.GetBytes(Convert.ToUInt16(value));
        }

        private double GetResistanceValue(uint src)
        {
            return Math.Round(Convert.ToDouble(src) * 0.001, 3);
        }

        private byte[] GetResistanceBytes(double value)
        {
            value *= 1000;
            return LittleEndian.GetBytes(Convert.ToUInt32(value));
        }

        /// <summary>
        /// The value is signed, so a raw -55 gives -5.5.
        /// </summary>
        private double GetTempValue(short src)
        {
            return Math.Round(Convert.ToDouble(src) * 0.1, 1);
        }

        private byte[] GetTempBytes(double value)
        {
            value *= 10;
            return LittleEndian.GetBytes(Convert.ToInt16(value));
        }
        #endregion
    }
}
