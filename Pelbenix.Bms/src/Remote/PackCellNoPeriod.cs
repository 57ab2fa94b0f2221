/*
 * Carries a cell number, a begin/end time range and a bank id as protobuf fields 1 to 4. ToString
 * prints only the time range.
 */
using System;
using ProtoBuf;

namespace Pelbenix.Bms.Remote
{
    /// <summary>
    /// cell number, 기간, bank guid을 전달하기 위한 자료구조
    /// </summary>
    [ProtoContract]
    public class PackCellNoPeriod
    {
        [ProtoMember(1)]
        public int CellNo;
        [ProtoMember(2)]
        public DateTime BeginTime;
        [ProtoMember(3)]
        public DateTime EndTime;
        [ProtoMember(4)]
        public Guid BankId;

        public override string ToString()
        {
            return string.Format("Begin[{0}] ~ End[{1}]", BeginTime, EndTime);
        }

        public static PackCellNoPeriod Create(int cellNo, DateTime begin, DateTime end)
        {
            // BankId is not set here, so it stays Guid.Empty until the caller assigns it.
            return new PackCellNoPeriod
            {
                CellNo = cellNo,
                BeginTime = begin,
                EndTime = end
            };
        }

    }
}
