/*
 * Protobuf record of one timestamp's totals (voltage, current, ambient temperature) plus two
 * cells; the totals are public fields, not properties.
 */
using System;

namespace Pelbenix.Bms.Domain
{
    [ProtoBuf.ProtoContract()]
    public class DateWithCell2
    {
        [ProtoBuf.ProtoMember(1)]
        public DateTime KeyTime { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public double TotalVolt;
        [ProtoBuf.ProtoMember(3)]
        public double TotalCurrent; 
        [ProtoBuf.ProtoMember(4)]
        public double AmbientTemp;

        private Cell _cell1;
        [ProtoBuf.ProtoMember(5)]
        public Cell Cell1
        {
            get {
                // Created on first read with CellNo 1, so the getter never returns null, even
                // after null is assigned; Cell2 does the same with CellNo 2.
                return _cell1 ?? (_cell1 = new Cell { CellNo = 1 });
            }
            set => _cell1 = value;
        }

        private Cell _cell2;
        [ProtoBuf.ProtoMember(6)]
        public Cell Cell2
        {
            get {
                return _cell2 ?? (_cell2 = new Cell { CellNo = 2 });
            }
            set => _cell2 = value;
        }
    }
}
