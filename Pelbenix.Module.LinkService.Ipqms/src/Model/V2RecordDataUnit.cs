/*
 * Parses one record block. The block holds a 2-byte cell count, a 6-byte device time and four
 * voltage/current pairs, followed by that many 8-byte cell entries. Each cell entry is decoded by
 * V2RecordCellDataUnit and added to CellList in order. Values are stored as doubles scaled to
 * tenths. ToString prints a compact, culture-invariant summary.
 */
using System;
using System.Collections.Generic;
using Pelbenix.Bms.Util;

namespace Pelbenix.Module.LinkService.Ipqms.Model
{
    public class V2RecordDataUnit
    {
        ushort _numOfCell;
        DeviceTime _currentTime;
        double _dcVoltage;
        double _dcCurrent;
        double _dc2AcrVoltage;
        double _dc2AcrCurrent;
        double _dc3AcsVoltage;
        double _dc3AcsCurrent;
        double _dc4ActVoltage;
        double _dc4ActCurrent;

        List<V2RecordCellDataUnit> _cellList;

        /// <summary>
        /// The 24 fixed bytes are 2 for the count, 6 for the time and 4 pairs of 2 + 2 bytes. For
        /// example, 3 cells need 3 × 8 + 24 = 48 bytes.
        /// </summary>
        public static int GetBufferSize(int cellCount)
        {
            return cellCount * V2RecordCellDataUnit.BufferSize + 24;
        }
        /// <summary>
        /// Counts the cells held in CellList, not NumOfCell. It therefore equals
        /// GetBufferSize(NumOfCell) only when the two agree, as they do after parsing.
        /// </summary>
        public int BufferSize
        {
            get { return CellList.Count * V2RecordCellDataUnit.BufferSize + 24; }
        }

        public ushort NumOfCell
        {
            get { return _numOfCell; }
            set { _numOfCell = value; }
        }

        public DeviceTime CurrentTime
        {
            get { return _currentTime; }
            set { _currentTime = value; }
        }

        public double DcVoltage
        {
            get { return _dcVoltage; }
            set { _dcVoltage = value; }
        }

        public double DcCurrent
        {
            get { return _dcCurrent; }
            set { _dcCurrent = value; }
        }

        public double Dc2AcrVoltage
        {
            get { return _dc2AcrVoltage; }
            set { _dc2AcrVoltage = value; }
        }

        public double Dc2AcrCurrent
        {
            get { return _dc2AcrCurrent; }
            set { _dc2AcrCurrent = value; }
        }

        public double Dc3AcsVoltage
        {
            get { return _dc3AcsVoltage; }
            set { _dc3AcsVoltage = value; }
        }

        public double Dc3AcsCurrent
        {
            get { return _dc3AcsCurrent; }
            set { _dc3AcsCurrent = value; }
        }

        public double Dc4ActVoltage
        {
            get { return _dc4ActVoltage; }
            set { _dc4ActVoltage = value; }
        }

        public double Dc4ActCurrent
        {
            get { return _dc4ActCurrent; }
            set { _dc4ActCurrent = value; }
        }

        /// <summary>
        /// Created on first access, so the getter never returns null.
        /// </summary>
        public List<V2RecordCellDataUnit> CellList
        {
            get
            {
                if (_cellList == null)
                {
                    _cellList = new List<V2RecordCellDataUnit>();
                }
                return _cellList;
            }
        }

        public V2RecordDataUnit()
        {
        }

        /// <summary>
        /// Only the 2-byte count is checked against src.Length here. The remaining reads expect src
        /// to hold GetBufferSize(NumOfCell) bytes from startIndex.
        /// </summary>
        public V2RecordDataUnit(Byte[] src, int startIndex)
        {
            if (src.Length < startIndex + 2)
            {
                throw new Exception("RDU의 크기가 작습니다. ");
            }

            // All reads, direct or through the helper, take absolute offsets into the same src
            // array.
            NumOfCell = LittleEndian.ToUint16(src, startIndex);

            var helper = new BufferParsingHelper(src);

            CurrentTime = new DeviceTime(helper.GetBytes(startIndex + 2, 6));
            // Skips the count and the time so that startIndex points at the first voltage.
            startIndex += 2 + 6;

            // Each pair is an unsigned voltage followed by a signed current, both in tenths. For
            // example, a raw 2305 gives 230.5 and a raw -12 gives -1.2.
            DcVoltage = GetVoltageValue(helper.GetUint16(startIndex));
            startIndex += 2;
            DcCurrent = GetCurrentValue(helper.GetInt16(startIndex));
            startIndex += 2;
            Dc2AcrVoltage = GetVoltageValue(helper.GetUint16(startIndex));
            startIndex += 2;
            Dc2AcrCurrent = GetCurrentValue(helper.GetInt16(startIndex));
            startIndex += 2;
            Dc3AcsVoltage = GetVoltageValue(helper.GetUint16(startIndex));
            startIndex += 2;
            Dc3AcsCurrent = GetCurrentValue(helper.GetInt16(startIndex));
            startIndex += 2;
            Dc4ActVoltage = GetVoltageValue(helper.GetUint16(startIndex));
            startIndex += 2;
            Dc4ActCurrent = GetCurrentValue(helper.GetInt16(startIndex));
            startIndex += 2;

            // Cells follow the fixed part back to back. Stepping by BufferSize keeps the offset in
            // line with the 8 bytes each cell constructor reads.
            for (int i = 0; i < NumOfCell; i++)
            {
                V2RecordCellDataUnit cell = new V2RecordCellDataUnit(src, startIndex);
                CellList.Add(cell);
                startIndex += V2RecordCellDataUnit.BufferSize;
            }
        }

        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append(" cnt").Append(NumOfCell);
            // Invariant culture keeps the decimal separator a dot on any machine locale.
            builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, 
                " d[ {0}, {1}]", DcVoltage, DcCurrent);
            builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture,
                " ar[ {0}, {1}]", Dc2AcrVoltage, Dc2AcrCurrent);
            builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture,
                " as[ {0}, {1}]", Dc3AcsVoltage, Dc3AcsCurrent);
            builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, 
                " at[ {0}, {1}]", Dc4ActVoltage, Dc4ActCurrent);

            // Casting to object forces a reference null check, bypassing any == overload on
            // DeviceTime. A missing time prints "__".
            builder.Append(" t").Append((object)CurrentTime == null ? "__" : CurrentTime.ToString());
            return builder.ToString();
        }

        private double GetCurrentValue(short src)
        {
            return Math.Round(Convert.ToDouble(src) * 0.1, 1);
        }

        /// <summary>
        /// Unlike the cell voltage, this one is in tenths with one decimal.
        /// </summary>
        private double GetVoltageValue(ushort src)
        {
            return Math.Round(Convert.ToDouble(src) * 0.1, 1);
        }

        /// <summary>
        /// Reverses GetCurrentValue, so -1.2 gives -12. Convert.ToInt16 rounds and throws
        /// OverflowException outside the short range. For example, 4000.0 scales to 40000, which
        /// overflows.
        /// </summary>
        private byte[] GetCurrentBytes(double value)
        {
            value *= 10;
            return LittleEndian.GetBytes(Convert.ToInt16(value));
        }

        /// <summary>
        /// Reverses GetVoltageValue, so 230.5 gives 2305. Values above 6553.5 overflow a ushort.
        /// </summary>
        private byte[] GetVoltageBytes(double value)
        {
            value *= 10; ;
            return LittleEndian.GetBytes(Convert.ToUInt16(value));
        }
    }
}
