/*
 * Plain record, without protobuf tags, holding an alarm Count per cell number within a bank.
 */
using System;

namespace Pelbenix.Bms.Domain
{
    public class ResistanceAlarmCount
    {
        public int Id { get; set; }
        public Guid BankId { get; set; }
        public int CellNumber { get; set; }
        public int Count { get; set; }
    }
}
