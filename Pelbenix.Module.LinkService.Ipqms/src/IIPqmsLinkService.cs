using System;
using Pelbenix.Bms.Domain;
using Pelbenix.Linkers;

namespace Pelbenix.Module.LinkService.Ipqms
{
    /// <summary>
    /// Link service for IPQMS devices: binds an accepted linker to the device's proxy and sends
    /// the device commands. Each command returns false when no proxy is bound for the id.
    /// </summary>
    public interface IIPqmsLinkService : ILinkService
    {
        void BindLinker(ILinker linker, DeviceInfo deviceInfo, DeviceChannel deviceChannel);

        bool DcAlarmSetToDevice(Guid proxyId, AlarmStandards alarm);

        bool CellAlarmSetToDevice(Guid proxyId, AlarmStandards alarm);

        bool RequestRecordData(Guid proxyId);

        bool RequestStartMeasuring(Guid proxyId);

        bool RequestStopMeasuring(Guid proxyId);

        bool RequestChangePeriod(Guid proxyId, int period);
    }
}
