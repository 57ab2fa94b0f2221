/*
 * Handles device command requests by switching on the request message. Measuring, stop, reset and
 * record-data requests are passed on as GuidHandler events carrying the request's Guid. Of these,
 * only record data also writes a RESP_RecordData reply. A module-status request replies with the
 * offline modules currently held by BqmsModuleObserver. Replies are serialized by Send and written
 * to the linker. Unknown messages are logged and return NOT_SUPPORT_SERVICE.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Pelbenix.Bms.AlarmService;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Event.EventHandlers;
using Pelbenix.Linkers;

namespace Pelbenix.Module.RemoteService.Protobuf.Server.DeviceCommandCateProcessors
{
    class DeviceCommandCateGetResponseProcessor
    {
        static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();

        #region Response 커멘트  

        /// <summary>
        /// These events are raised only from the Response handlers below. The class does no device
        /// work itself; whoever subscribes carries out the command for the given bank Guid.
        /// </summary>
        public event GuidHandler RequestRecordDataByBankId;
        public event GuidHandler RequestMeasuringResistanceByBankId;
        public event GuidHandler RequestStopMeasuringByBankId;
        public event GuidHandler RequestResetByBankId;

        #endregion

        public ResponseState Response(ILinker linker, ProtoPack requestPack)
        {
            switch (requestPack.Msg)
            {
                case PackMsg.REQ_MESURING_RESISTANCE:
                    // Measure, stop and reset send no reply; SUCCESS is returned even when no
                    // handler is subscribed.
                    return ResponseMeasuringResistance(requestPack.Guid);

                case PackMsg.REQ_STOP_MESURING:
                    return ResponseStopMeasuring(requestPack.Guid);

                case PackMsg.REQ_BQMS_MODULE_STATUS:
                    return ResponseModuleStatus(linker, requestPack);

                case PackMsg.REQ_RecordData:
                    return ResponseRecordData(linker, requestPack);

                case PackMsg.REQ_Reset:
                    return ResponseReset(requestPack.Guid);

                default:
                    log.Error("요청 [{0} / {1}] 에대한 메세지 서비스가 없습니다.", requestPack.Category, requestPack.Msg);
                    return ResponseState.NOT_SUPPORT_SERVICE;
            }
        }


        #region Response 섹션

        private ResponseState ResponseRecordData(ILinker linker, ProtoPack requestPack)
        {

            // Event invocation is synchronous, so the reply below is written only after every
            // subscriber has returned. With no subscriber, the null-conditional call does nothing
            // and the reply is still sent.
            RequestRecordDataByBankId?.Invoke(requestPack.Guid);
            ProtoPack dataCommandPack = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_RecordData, PackType.RecordData, 0);
            Send(linker, dataCommandPack);

            return ResponseState.SUCCESS;
        }

        private ResponseState ResponseModuleStatus(ILinker linker, ProtoPack requestPack)
        {
            // The BQMS proxies change the module list from their own threads, so it is read under
            // the observer's lock. An empty result still sends a reply.
            IEnumerable<ModuleStatus> offlineModuleStatus;
            lock (BqmsModuleObserver.Instance)
                offlineModuleStatus = BqmsModuleObserver.Instance.listModuleStatus.Where(r => r.IsOffline == true).ToList();
            // Only modules with IsOffline true are included, so a reply with no entries means no
            // module is currently marked offline.
            ProtoPack res = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_BQMS_MODULE_STATUS, PackType.BqmsModuleStatus, offlineModuleStatus);
            Send(linker, res);
            return ResponseState.SUCCESS;
        }

        private ResponseState ResponseMeasuringResistance(Guid bankId)
        {
            if (RequestMeasuringResistanceByBankId != null)
            {
                // The handler runs on the caller's thread, so a slow subscriber delays the SUCCESS
                // return and the next request on this linker.
                RequestMeasuringResistanceByBankId(bankId);
            }
            return ResponseState.SUCCESS;
        }

        private ResponseState ResponseReset(Guid bankId)
        {
            if (RequestResetByBankId != null)
            {
                RequestResetByBankId(bankId);
            }
            return ResponseState.SUCCESS;
        }

        private ResponseState ResponseStopMeasuring(Guid bankId)
        {
            if (RequestStopMeasuringByBankId != null)
            {
                RequestStopMeasuringByBankId(bankId);
            }
            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Send is static here because it touches no instance state; each call writes exactly one
        /// serialized pack.
        /// </summary>
        private static void Send(ILinker linker, ProtoPack pack)
        {

            byte[] msg = ProtoPack.Serialize(pack);
            WriteMessage writeMessage = new WriteMessage { MessageData = msg, MsgSize = msg.Length };
            linker.WriteMessage(writeMessage);
        }
        #endregion
    }
}
