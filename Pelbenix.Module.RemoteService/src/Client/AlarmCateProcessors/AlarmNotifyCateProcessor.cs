/*
 * Handles alarm-category packs from a remote proxy. A live alarm notification goes into the
 * AlarmObserverView instance together with the proxy's Id. The five alarm-list responses go to the
 * callback stored for the pack's RequestGuid. Any other message in this category is only logged as
 * an error. Processing is the entry point, and ResponseAlarmList is reached only from it.
 */
using NLog;
using System;
using System.Collections.Generic;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ViewLayer;


namespace Pelbenix.Module.RemoteService.Protobuf.Client.AlarmCateProcessors
{
    /// <summary>
    /// 알람 Accumulate 전처리 수행.
    /// 1. Alarm[70] 정리.
    /// 2. AlarmList[71] or AlarmListOfOnlyMajor[72] or AlarmListByCancel[73] or AlarmListOfBankType[75] or AlarmListOfCellType[77] 정리.
    /// </summary>
    internal static class AlarmNotifyCateProcessor
    {
        #region Logger 
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        #endregion

        public static void Processing(RemoteContext context, IRemoteProxy remoteProxy, ProtoPack pack)
        {
            // Alarm pack Accumulate...
            if (pack.Msg == PackMsg.NOTIFY_ALARM)
            {
                // The pack's Type is checked against AlarmItem before the payload is read as a
                // single AlarmItem.
                PackTypeCheck.IsSame(pack.Type, PackType.AlarmItem);

                var alarmItem = pack.Get<AlarmItem>();

                log.Trace("Resc Alarm pack : {0}", alarmItem);

                // The proxy's Id goes with the item into the one view instance, so the view
                // receives which connection each alarm arrived on.
                AlarmObserverView.Instance.Update(remoteProxy.Id, alarmItem);

            }
            else if (pack.Msg == PackMsg.RESP_HISTORY_ALARM_LIST ||
                    pack.Msg == PackMsg.RESP_ALARM_LIST_OF_BANK_HISTORY ||
                    pack.Msg == PackMsg.RESP_ALARM_LIST_OF_CELL_HISTORY ||
                    pack.Msg == PackMsg.RESP_ALARM_LIST_OF_BANK ||
                    pack.Msg == PackMsg.RESP_ALARM_LIST_OF_CELL)
            {
                // 1) 알람 리스트 존재시 리스트 갱신 처리 
                // 응답 Action list는 UI에서 생성하며 UI에서 호출된 request시에 등록된다.
                ResponseAlarmList(context, remoteProxy, pack);
            }
            else
            {
                log.Error("응닶 [{0} / {1}] 에대한 메세지 서비스가 없습니다.", pack.Category, pack.Msg);
            }
        }

        private static void ResponseAlarmList(RemoteContext context, IRemoteProxy remoteProxy, ProtoPack pack)
        {
            // All five list responses are read as a List<AlarmItem>, so they share the
            // AlarmItemList type check.
            PackTypeCheck.IsSame(pack.Type, PackType.AlarmItemList);

            var alarmItems = pack.Get<List<AlarmItem>>();

            // An empty RequestGuid means there is no request to answer. The list is then dropped
            // without calling any callback and without logging.
            if (pack.RequestGuid != Guid.Empty)
            {
                // 2) 응답 Action
                if (remoteProxy.TryGetResponseAction(pack.RequestGuid, out Action<IRemoteProxy, PackActionData> responseAction))
                {
                    log.Trace("알람 응답 엑션 콜.");
                    // The callback gets the proxy and a PackActionData carrying Msg, Type and the
                    // list. One callback can therefore tell the five list responses apart by Msg.
                    responseAction.Invoke(remoteProxy, new PackActionData
                    {
                        Msg = pack.Msg,
                        Type = pack.Type,
                        Value = alarmItems
                    });
                }
                else
                {
                    log.Error("액션콜이 존재하지 않습니다.");
                }
            }
        }
    }
}
