/*
 * Holds alarm summaries for DC voltage, DC current, ambient temperature and the cell readings, and
 * derives one combined State from them; only that derived value carries a protobuf attribute, so
 * the summary objects are not part of the serialized form.
 */
using System;
using System.Linq;

namespace Pelbenix.Bms.Domain
{
    [ProtoBuf.ProtoContract()]
    public class AlarmState
    {
        public AlarmState()
        {
        }

        public HighLowAlarmSummary DcVoltage { get; set; }
        public HighLowAlarmSummary DcCurrent { get; set; }
        public HighLowAlarmSummary AmbientTemperature { get; set; }
        public HighLowAlarmSummary CellVolt { get; set; }
        public HighLowAlarmSummary CellTemp { get; set; }
        public OverWarnAlarmSummary CellResistance { get; set; }

        [ProtoBuf.ProtoMember(1)]
        public State states
        {
            get {
                // The State with the highest byte value among the three cell summaries wins; the
                // DC and ambient summaries are not consulted, and all three cell summaries must be
                // non-null here.
                return (State)Math.Max(Math.Max((byte)CellVolt.State, (byte)CellTemp.State), (byte)CellResistance.State);
            }
        }
    }
}
