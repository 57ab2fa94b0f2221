/*
 * Defines the values passed between the serializer and deserializer: control-byte values, pack and
 * measurement kinds, and the DataPack and ResponsePack objects that DnpDeserialize fills. DataPack
 * holds a lazily created list of CellData entries, and both it and CellData format themselves as
 * text.
 */
namespace Pelbenix.Dnp
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// These numbers are the control bytes on the wire: DnpDeserialize compares against Remote,
    /// while DnpSerialize writes the same two values as literals.
    /// </summary>
    public enum DataLinkControl
    {
        Master = 0xC4,
        Remote = 0x44,
    }

    public enum DataPackType
    {
        ReadData,
        MeasuringData,
    }

    public enum DataType
    {
        None,
        TotalVoltage,
        AmbientTemp,
        CellVoltage,
        CellResistance,
    }

    public class CellData
    {
        public DataType DataType { get; set; }
        public byte CellNo { get; set; }
        public double Value { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("t : ").Append(DataType)
                .Append(" n : ").Append(CellNo)
                .Append(" v : ").Append(Value);

            return sb.ToString();
        }
    }

    public class DataPack
    {
        /// <summary>
        /// Defaults to ReadData, the first member, unless DnpDeserialize sets MeasuringData.
        /// </summary>
        public DataPackType Type { get; set; }

        List<CellData> _cellDatas;
        public List<CellData> Datas
        {
            get
            {
                // The list is created on first access, so Datas is never null; with no setter,
                // callers fill the returned list in place.
                return this._cellDatas ?? (this._cellDatas = new List<CellData>());
            }
        }        

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("pack : ").Append(Type).Append(" cnt : ").Append(Datas.Count).AppendLine();

            foreach (CellData d in Datas)
            {
                sb.Append(d).AppendLine();
            }

            return sb.ToString();
        }
    }

    public class ResponsePack
    {
        public ushort SrcAddr { get; set; }
        public ushort DestAddr { get; set; }
    }
}
