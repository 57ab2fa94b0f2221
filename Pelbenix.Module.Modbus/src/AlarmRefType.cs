namespace Pelbenix.Module.Modbus
{
    /// <summary>
    /// Threshold kinds handed to UpdateAlarmRef; the values are those of BankDb.AlarmType.
    /// </summary>
    public static class AlarmRefType
    {
        public const int ALARM_VOLT_HIGH = 0;
        public const int ALARM_VOLT_LOW = 1;
        public const int ALARM_TEMP_HIGH = 2;
        public const int ALARM_TEMP_LOW = 3;
        public const int CELL_RESISTANCE = 4;
        public const int FLOAT_VOLT_HIGH = 6;
        public const int FLOAT_VOLT_LOW = 7;
        public const int FLOAT_CURR_HIGH = 8;
        public const int FLOAT_CURR_LOW = 9;
    }
}
