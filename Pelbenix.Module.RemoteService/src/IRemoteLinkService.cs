/*
 * Extends ILinkService with Guid-keyed bank events, a period-change event, an OID-list change
 * event and a Publish method for one ProtoPack.
 */
using System;
using Pelbenix.Bms.Remote;
using Pelbenix.Linkers;
using GuidHandler = Pelbenix.Event.EventHandlers.GuidHandler;
using PeriodHandler = Pelbenix.Event.EventHandlers.PeriodHandler;

namespace Pelbenix.Module.RemoteService.Protobuf
{
    public interface IRemoteLinkService : ILinkService
    {
        event GuidHandler RequestRecordDataByBankId;
        event GuidHandler RequestMeasuringResistanceByBankId;
        event GuidHandler RequestStopMeasuringByBankId;
        event GuidHandler AlarmRefUpdateByBankId;
        event GuidHandler DCAlarmSet2DevByBankId;
        event GuidHandler CellAlarmSet2DevByBankId;
        event EventHandler OidListChanged;
        event PeriodHandler ChangePeriodByBankId;
        event GuidHandler RequestResetByBankId;

        /// <summary>
        /// Takes a fully built ProtoPack, the same type that IRemoteProxy.Send takes.
        /// </summary>
        void Publish(ProtoPack pack);
    }
}
