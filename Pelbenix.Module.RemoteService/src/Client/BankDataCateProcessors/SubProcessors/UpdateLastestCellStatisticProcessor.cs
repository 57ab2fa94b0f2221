/*
 * Stores one cell-statistic response in bankView.CellStatistic. Update selects a handler by
 * pack.Msg, and each handler checks that the pack is a Statistic, reads it and replaces the volt,
 * temperature or resistance member. Each handler reads CellStatistic, changes one member and
 * assigns it back, so the other two members keep their earlier values. Messages other than the
 * three listed fall through and change nothing.
 */
using NLog;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ViewLayer;

namespace Pelbenix.Module.RemoteService.Protobuf.Client.BankDataCateProcessors.SubProcessors
{
    /// <summary>
    /// Resv Type : CellStatistic(31)
    /// Msg : RESP_STATISTIC_OF_CELL_VOLT(65) ~ RESP_STATISTIC_OF_CELL_RESIST(67)
    /// </summary>
    internal static class UpdateLastestCellStatisticProcessor
    {
        #region Logger 
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        #endregion

        public static void Update(ProtoPack pack, BankView bankView)
        {
            // All three payloads share the Statistic type, so the message alone decides which
            // member is written.
            switch(pack.Msg)
            {
                case PackMsg.RESP_STATISTIC_OF_CELL_VOLT:
                    UpdateCellVoltStatistic(pack, bankView); return;
                case PackMsg.RESP_STATISTIC_OF_CELL_TEMP:
                    UpdateCellTempStatistic(pack, bankView); return;
                case PackMsg.RESP_STATISTIC_OF_CELL_RESIST:
                    UpdateCellResistStatistic(pack, bankView); return;
            }
        }

        private static void UpdateCellVoltStatistic(ProtoPack pack, BankView bankView)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.Statistic);
            var value = pack.Get<Statistic>();

            log.Trace("recv lastest volt Statistic {0}", value);

            var statistic = bankView.CellStatistic;
            statistic.CellVolt = value;
            // Assigning the whole value back sends the change through the BankView setter, and
            // this also works if CellStatistic is a struct.
            bankView.CellStatistic = statistic;
        }

        private static void UpdateCellTempStatistic(ProtoPack pack, BankView bankView)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.Statistic);
            var value = pack.Get<Statistic>();

            log.Trace("recv lastest temp Statistic {0}", value);

            var statistic = bankView.CellStatistic;
            statistic.CellTemp = value;
            bankView.CellStatistic = statistic;
        }

        private static void UpdateCellResistStatistic(ProtoPack pack, BankView bankView)
        {
            PackTypeCheck.IsSame(pack.Type, PackType.Statistic);
            var value = pack.Get<Statistic>();

            log.Trace("recv lastest resistance Statistic {0}", value);

            var statistic = bankView.CellStatistic;
            statistic.CellResistance = value;
            bankView.CellStatistic = statistic;
        }
    }
}
