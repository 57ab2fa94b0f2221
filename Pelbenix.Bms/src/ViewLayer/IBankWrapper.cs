/*
 * Declares what view-layer code can read from a bank object: its identity, cell count and state,
 * which are read-only. It also exposes settable name, path, device and bank info, DC and ambient
 * readings, alarm summary and standards, cell statistics, cells and an equalizing-charge flag.
 */
using System;
using System.Collections.Generic;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Bms.ViewLayer
{
    /// <summary>
    /// Bank Id 는 Wrapper만 갖는다. Bank 대신 Wrapper를 핸들러 매개변수로 하자.
    /// </summary>
    public interface IBankWrapper
    {
        Guid Id { get; }
        string Name { get; set; }
        int NumOfCells { get; }
        BankInfo BankInfo { get; set; }
        DeviceInfo DeviceInfo { get; set; }
        AlarmSummary AlarmSummary { get; set; }
        CellStatistic CellStatistic { get; set; }
        BankDc BankDc { get; set; }
        AmbientTemp AmbientTemp { get; set; }
        string Path { get; set; }
        List<Cell> CellList { get; set; }
        AlarmStandards AlarmStandards { get; set; }
        State State { get; }
        bool NeedEqualizingCharge { get; set; }
    }
}
