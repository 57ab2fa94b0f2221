using System;
using Pelbenix.Bms.Domain;
using Pelbenix.Linkers;

namespace Pelbenix.Module.LinkService.Bds
{
    /// <summary>
    /// Link service for BDS/BMU devices: binds an accepted linker to the device's proxy and sends
    /// the device commands. Each command returns false when no proxy is bound for the id.
    /// </summary>
    public interface IBdsLinkService : ILinkService
    {
        void BindLinker(ILinker linker, DeviceInfo deviceInfo, DeviceChannel deviceChannel);

        bool DcAlarmSetToDevice(Guid proxyId, int NumofUnit, AlarmStandards alarm);

        bool CellAlarmSetToDevice(Guid proxyId, int NumofUnit, AlarmStandards alarm);

        bool RequestFirmwareVersion(Guid proxyId);

        bool RequestRecordData(Guid proxyId);

        bool RequestStartMeasuring(Guid proxyId);

        bool RequestStopMeasuring(Guid proxyId);

        bool RequestChangePeriod(Guid proxyId, int period);
    }
}
