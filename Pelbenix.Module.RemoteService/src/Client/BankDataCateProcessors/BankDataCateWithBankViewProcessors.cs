/*
 * Applies bank-scoped response packs from the remote side to the client's BankView objects.
 * Processing finds the BankView in context.BankViewDic by the pack's Guid. It then picks a handler
 * by the pack's Msg, and for the combined DC/ambient-temperature response by its Type as well.
 * Each Recv method decodes the payload with pack.Get and replaces the matching BankView property.
 * The alarm standard, alarm summary and cell statistic responses are handed to SubProcessors
 * update calls instead. Packs for an unknown Guid or an unhandled Msg are logged as errors and
 * otherwise dropped.
 */
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ViewLayer;
using NLog;
using System;
using System.Collections.Generic;

namespace Pelbenix.Module.RemoteService.Protobuf.Client.BankDataCateProcessors
{
    static class BankDataCateWithBankViewProcessors
    {
        static Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Entry point for one received pack. When no BankView is registered under pack.Guid,
        /// nothing is changed and the pack is only logged.
        /// </summary>
        public static void Processing(RemoteContext context, IRemoteProxy remoteProxy, ProtoPack pack)
        {
            Guid guid = pack.Guid;
            if (context.BankViewDic.TryGetValue(guid, out BankView bankView))
            {
                switch (pack.Msg)
                {
                    case PackMsg.RESP_BANK_DC_LIST: //15
                        RecvBankDcList(pack, bankView);
                        break;

                    case PackMsg.RESP_BANK_DC_AMBIENT_TEMP:
                        // This Msg carries one of two payloads, told apart by Type. A Type other
                        // than BankDc or AmbientTemp falls out of the inner switch with no handler
                        // and no log entry.
                        switch (pack.Type)
                        {
                            case PackType.BankDc: //15
                                RecvBankDc(pack, bankView);
                                break;
                            case PackType.AmbientTemp: //17
                                RecvAmbientTemp(pack, bankView);
                                break;
                        }
                        break;
                    case PackMsg.RESP_CELL_LIST: //17
                        RecvCellList(pack, bankView);
                        break;
                    case PackMsg.RESP_BANK_INFO:  //32
                        RecvBankInfo(pack, bankView);
                        break;
                    case PackMsg.RESP_DEVICE_INFO: //27
                        RecvDeviceInfo(pack, bankView);
                        break;
                    // All ten alarm-standard responses are passed unchanged, together with the
                    // bank's view, to one shared update call.
                    case PackMsg.RESP_ALARM_STANDARD_OF_DC_VOLT: //42
                    case PackMsg.RESP_ALARM_STANDARD_OF_DC_CURR:
                    case PackMsg.RESP_ALARM_STANDARD_OF_CHARGE:
                    case PackMsg.RESP_ALARM_STANDARD_OF_DISCHARGE:
                    case PackMsg.RESP_ALARM_STANDARD_OF_CELL_VOLT:
                    case PackMsg.RESP_ALARM_STANDARD_OF_CELL_TEMP:
                    case PackMsg.RESP_ALARM_STANDARD_OF_CELL_RESIST:
                    case PackMsg.RESP_ALARM_STANDARD_OF_AMBIENT_TEMP:
                    case PackMsg.RESP_ALARM_STANDARD_OF_CELL_SIEMENS:
                    case PackMsg.RESP_ALARM_STANDARD_OF_EQUALIZING_CHARGE:
                        SubProcessors.UpdateLastestAlarmStandardsProcessor.Update(pack, bankView);
                        break;
                    // The six alarm-summary responses likewise share a single update call.
                    case PackMsg.RESP_ALARM_SUMMARY_OF_DC_VOLT: //35
                    case PackMsg.RESP_ALARM_SUMMARY_OF_DC_CURR:
                    case PackMsg.RESP_ALARM_SUMMARY_OF_AMBIENT_TEMP:
                    case PackMsg.RESP_ALARM_SUMMARY_OF_CELL_VOLT:
                    case PackMsg.RESP_ALARM_SUMMARY_OF_CELL_TEMP:
                    case PackMsg.RESP_ALARM_SUMMARY_OF_CELL_RESIST:
                        SubProcessors.UpdateLastestAlarmSummaryProcessor.Update(pack, bankView);
                        break;
                    // The three cell-statistic responses share one update call in the same way.
                    case PackMsg.RESP_STATISTIC_OF_CELL_VOLT: //65
                    case PackMsg.RESP_STATISTIC_OF_CELL_TEMP:
                    case PackMsg.RESP_STATISTIC_OF_CELL_RESIST:
                        SubProcessors.UpdateLastestCellStatisticProcessor.Update(pack, bankView);
                        break;
                    // Msg values not listed here are reported with the pack's Category and Msg and
                    // are otherwise ignored.
                    default:
                        log.Error("응닶 [{0} / {1}] 에대한 메세지 서비스가 없습니다.", pack.Category, pack.Msg);
                        break;
                }
            }
            else
            {
                log.Error("요청 [{0}] 에대한 뱅크[{1}]가 존재하지 않습니다.", pack.Msg, pack.Guid);
            }
        }

        /// <summary>
        /// Replaces the view's BankInfo wholesale with the decoded payload, with no null test.
        /// </summary>
        static void RecvBankInfo(ProtoPack pack, BankView bankView)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.BankInfo);
            BankInfo bankInfo = pack.Get<BankInfo>();
            bankView.BankInfo = bankInfo;
        }

        static void RecvDeviceInfo(ProtoPack pack, BankView bankView)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.DeviceInfo);
            var deviceInfo = pack.Get<DeviceInfo>();
            bankView.DeviceInfo = deviceInfo;
        }

        /// <summary>
        /// Unlike BankInfo and DeviceInfo, a null decoded list counts as no update, so the view
        /// keeps its previous DC list. A non-null list, including an empty one, goes to
        /// SetBankDcList.
        /// </summary>
        static void RecvBankDcList(ProtoPack pack, BankView bankView)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.BankDcList);
            List<BankDc> bankDcList = pack.Get<List<BankDc>>();
            if (bankDcList == null)
            {
                log.Debug("bankDcList is null");
                return;
            }
            bankView.SetBankDcList(bankDcList);
        }

        /// <summary>
        /// Logs the decoded DC reading, then replaces BankView.BankDc with it. There is no null
        /// check here, so a null decode is assigned as it is.
        /// </summary>
        static void RecvBankDc(ProtoPack pack, BankView bankView)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.BankDc);
            BankDc bankDc = pack.Get<BankDc>();
            log.Debug(bankDc);
            bankView.BankDc = bankDc;
        }

        static void RecvAmbientTemp(ProtoPack pack, BankView bankView)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.AmbientTemp);
            AmbientTemp ambientTemp = pack.Get<AmbientTemp>();
            log.Debug(ambientTemp);
            bankView.AmbientTemp = ambientTemp;
        }

        /// <summary>
        /// Follows the same null rule as the DC list: a null decode leaves CellList untouched. A
        /// non-null list, even one with zero cells, replaces it directly after its count is logged.
        /// </summary>
        static void RecvCellList(ProtoPack pack, BankView bankView)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.CellList);
            var cellList = pack.Get<List<Cell>>();
            if (cellList == null)
            {
                log.Debug("cell list is null");
                return;
            }

            log.Debug("cell list {0}", cellList.Count);
            bankView.CellList = cellList;
        }

    }
}
