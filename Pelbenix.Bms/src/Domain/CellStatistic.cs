using ProtoBuf;

namespace Pelbenix.Bms.Domain
{
    /// <summary>
    /// Starts with all three statistics reset (High -999, Low 999, Average -999).
    /// </summary>
    [ProtoContract]
    public class CellStatistic
    {
        public CellStatistic()
        {
            // Statistic is a struct: Reset a local copy, then assign it.
            var empty = new Statistic();
            empty.Reset();
            CellVolt = empty;
            CellTemp = empty;
            CellResistance = empty;
        }

        [ProtoMember( 1 )]
        public Statistic CellVolt { get; set; }

        [ProtoMember( 2 )]
        public Statistic CellTemp { get; set; }

        [ProtoMember( 3 )]
        public Statistic CellResistance { get; set; }
    }
}
