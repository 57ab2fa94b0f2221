using ProtoBuf;

namespace Pelbenix.Bms.Domain
{
    /// <summary>
    /// Assumes Statistic initializes itself, since the constructor calls Reset on the properties
    /// without assigning them.
    /// </summary>
    [ProtoContract]
    public class CellStatistic
    {
        public CellStatistic()
        {
            CellVolt.Reset();
            CellTemp.Reset();
            CellResistance.Reset();
        }

        [ProtoMember( 1 )]
        public Statistic CellVolt { get; set; }

        [ProtoMember( 2 )]
        public Statistic CellTemp { get; set; }

        [ProtoMember( 3 )]
        public Statistic CellResistance { get; set; }
    }
}
