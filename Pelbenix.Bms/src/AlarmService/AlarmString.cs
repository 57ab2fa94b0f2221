using System;
using System.Text;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Bms.AlarmService
{
    /// <summary>
    /// Alarm texts sent by AlarmObserver: HTML mail bodies in the form of the resistance mail
    /// ("System : ...&lt;br/&gt;"), and one-line SMS texts.
    /// </summary>
    public static class AlarmString
    {
        public static string GetDcAlarmString(AlarmItem item, string bankName)
        {
            return MailBody(bankName, null, item, BankAlarmName(item));
        }

        public static string GetCellAlarmString(AlarmItem item, string bankName)
        {
            return MailBody(bankName, item.CellNo, item, CellAlarmName(item));
        }

        public static string GetSMSDcAlarmString(AlarmItem item, string bankName)
        {
            return SmsText(bankName, null, item, BankAlarmName(item));
        }

        public static string GetSMSCellAlarmString(AlarmItem item, string bankName)
        {
            return SmsText(bankName, item.CellNo, item, CellAlarmName(item));
        }

        private static string MailBody(string bankName, int? cellNo, AlarmItem item, string alarmName)
        {
            GetValues(item, out var limit, out var value, out var time);
            var builder = new StringBuilder();
            builder.AppendFormat("System : {0}<br/>\r\n", bankName);
            if (cellNo.HasValue)
            {
                builder.AppendFormat("Cell : {0}<br/>\r\n", cellNo.Value);
            }
            builder.AppendFormat("Alarm status : {0} {1}<br/>\r\n", alarmName, StatusName(item));
            builder.AppendFormat("Measured value : {0}<br/>\r\n", value);
            builder.AppendFormat("Limit value : {0}<br/>\r\n", limit);
            builder.AppendFormat("Time : {0:yyyy-MM-dd HH:mm:ss}<br/>", time);
            return builder.ToString();
        }

        private static string SmsText(string bankName, int? cellNo, AlarmItem item, string alarmName)
        {
            GetValues(item, out var limit, out var value, out var time);
            var cell = cellNo.HasValue ? $" Cell {cellNo.Value}" : "";
            return $"[BMS] {bankName}{cell} {alarmName} {StatusName(item)} {value}({limit}) {time:MM-dd HH:mm}";
        }

        /// <summary>
        /// An outbreak reports the values it was raised with; a clear reports its clearing tag.
        /// </summary>
        private static void GetValues(AlarmItem item, out double limit, out double value, out DateTime time)
        {
            if (item.State == AlarmProcessState.Clear)
            {
                limit = item.LastestTag.LimitValue;
                value = item.LastestTag.Value;
                time = item.LastestTag.Time;
                return;
            }
            limit = item.OutbreakLimit;
            value = item.OutbreakValue;
            time = item.MakeTime;
        }

        private static string StatusName(AlarmItem item)
        {
            return item.State == AlarmProcessState.Clear ? "Clear" : "Alarm";
        }

        private static string BankAlarmName(AlarmItem item)
        {
            switch ((AlarmBankSubCategory)item.SubCategory)
            {
                case AlarmBankSubCategory.DcVoltage:
                    return "DC voltage " + HighLowName((HighLowState)item.DescType);
                case AlarmBankSubCategory.DcCurrent:
                    return "DC current " + HighLowName((HighLowState)item.DescType);
                case AlarmBankSubCategory.AmbientTemp:
                    return "Ambient temperature " + HighLowName((HighLowState)item.DescType);
                case AlarmBankSubCategory.Discharge:
                    return "Discharge";
                case AlarmBankSubCategory.NeedEqualizingCharge:
                    return "Need equalizing charge";
            }
            return "Bank";
        }

        private static string CellAlarmName(AlarmItem item)
        {
            switch ((AlarmCellSubCategory)item.SubCategory)
            {
                case AlarmCellSubCategory.CellVolt:
                    return "Cell voltage " + HighLowName((HighLowState)item.DescType);
                case AlarmCellSubCategory.CellTemp:
                    return "Cell temperature " + HighLowName((HighLowState)item.DescType);
                case AlarmCellSubCategory.CellResistance:
                    return "Internal resistance " + ((State)item.DescType == State.FAIL ? "Fail" : "Warning");
            }
            return "Cell";
        }

        private static string HighLowName(HighLowState state)
        {
            switch (state)
            {
                case HighLowState.HIGH_OVER:
                    return "High Fail";
                case HighLowState.HIGH_WARN:
                    return "High Warning";
                case HighLowState.LOW_OVER:
                    return "Low Fail";
                case HighLowState.LOW_WARN:
                    return "Low Warning";
            }
            return "Normal";
        }
    }
}
