/*
 * Groups per-measurement alarm counters: five high/low summaries, an over/warn summary for cell
 * resistance, and an equalizing-charge summary. The constructor creates all but EqualizingCharge,
 * which stays null until assigned. NumOfBankAlarm adds only three of the counters, and State
 * reduces six component states to one.
 */
using ProtoBuf;
using System;

namespace Pelbenix.Bms.Domain
{
    [ProtoContract]
    public class AlarmSummary
    {
        public AlarmSummary()
        {
            DcVoltage = new HighLowAlarmSummary();
            DcCurrent = new HighLowAlarmSummary();
            AmbientTemperature = new HighLowAlarmSummary();
            CellVolt = new HighLowAlarmSummary();
            CellTemp = new HighLowAlarmSummary();
            CellResistance = new OverWarnAlarmSummary();
        }

        [ProtoMember( 1 )]
        public HighLowAlarmSummary DcVoltage { get; set; }

        [ProtoMember( 2 )]
        public HighLowAlarmSummary DcCurrent { get; set; }

        [ProtoMember( 3 )]
        public HighLowAlarmSummary AmbientTemperature { get; set; }

        [ProtoMember( 4 )]
        public HighLowAlarmSummary CellVolt { get; set; }

        [ProtoMember( 5 )]
        public HighLowAlarmSummary CellTemp { get; set; }
        
        [ProtoMember( 6 )]
        public OverWarnAlarmSummary CellResistance { get; set; }

        [ProtoMember( 7 )]
		public HighLowAlarmSummary EqualizingCharge { get; set; }

		public int NumOfBankAlarm
        {
            get
            {
                // Cell-level summaries are left out; e.g. DcVoltage 2, DcCurrent 0 and
                // AmbientTemperature 1 give 3.
                return DcVoltage.TotalCount + DcCurrent.TotalCount + AmbientTemperature.TotalCount;
            }
        }

        public State State
        {
            get
            {
                // Takes the largest underlying byte value of the six states, so the declared order
                // of State's members decides which one wins. EqualizingCharge is not consulted.
                return (State)Math.Max(
                    Math.Max(
                        Math.Max(
                            Math.Max(
                                Math.Max( (byte)CellVolt.State, (byte)CellTemp.State ),
                                (byte)CellResistance.State ),
                            (byte)DcVoltage.State ),
                        (byte)DcCurrent.State ),
                    (byte)AmbientTemperature.State );
            }
        }
    }
}
