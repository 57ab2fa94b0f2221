/*
 * Read-only view over a single Cell that exposes its number, the numeric values of its voltage,
 * resistance and temperature readings, its state and two timestamps, all read from the Cell on
 * each access. Unlike BankView it raises no events, so callers must read again to see changes.
 */
using Pelbenix.Bms.Domain;

namespace Pelbenix.Bms.ViewLayer
{
    public class CellView
    {
        #region [private field] ---------------------
        private readonly Cell _cell;
        #endregion

        #region [public property] --------------------------------
        public Cell Cell
        {
            get
            {
                return _cell;
            }
        }
        public int CellNo
        {
            get
            {
                return _cell.CellNo;
            }
        }
        public double VoltValue
        {
            get
            {
                return _cell.Voltage.Value;
            }
        }
        public double ResistValue
        {
            get
            {
                return _cell.Resistance.Value;
            }
        }
        public double TempValue
        {
            get
            {
                return _cell.Temperature.Value;
            }
        }
        public State State
        {
            get
            {
                return _cell.State;
            }
        }
        public long KeyTimestamp
        {
            get
            {
                return _cell.KeyTimestamp;
            }
        }
        public long UpdateTimestamp
        {
            get
            {
                return _cell.UpdateTimestamp;
            }
        }
        #endregion

        #region [public method] ---------------------------------
        #region [コンストラクタ]
        /// <summary>
        /// The cell is kept by reference, not copied, so later changes to it appear through these
        /// properties.
        /// </summary>
        public CellView(Cell cell)
        {
            _cell = cell;
        }
        #endregion
        #endregion
    }
}
