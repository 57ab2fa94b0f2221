/*
 * Plain record with no protobuf attributes, holding the maximum, minimum and average of cell
 * voltage, resistance and temperature at one Time, keyed by an integer Id.
 */
using System;

namespace Pelbenix.Bms.Domain
{
    public class CellAvg
    {
        public int Id { get; set; }
        public DateTime Time { get; set; }
        public double VoltageMax { get; set; }
        public double VoltageMin { get; set; }
        public double VoltageAvg { get; set; }
        public double ResistanceMax { get; set; }
        public double ResistanceMin { get; set; }
        public double ResistanceAvg { get; set; }
        public double TempMax { get; set; }
        public double TempMin { get; set; }
        public double TempAvg { get; set; }
    }
}
