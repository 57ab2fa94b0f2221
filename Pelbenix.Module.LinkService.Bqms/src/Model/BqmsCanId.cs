/*
 * Defines the integer CAN identifiers used by the BQMS link as compile-time constants, and turns
 * any identifier back into a short text label through the static ToString(int). The constants hold
 * no state and are only compared by value. The label lookup also recognises two identifiers from
 * BqmsSendId, so its results cover both sets of identifiers.
 */
namespace Pelbenix.Module.LinkService.Bqms.Model
{
    /// <summary>
    /// BQMSêÊégóp CANid
    /// </summary>
    public static class BqmsCanId
    {
        /// <summary>
        /// The *_MASK values and most request codes keep their low twelve bits at zero. STRING_VC,
        /// OUT_CONTRACT and STRING_GAIN are the exceptions: they end in 0xEE.
        /// </summary>
        public const int C_VOLT_MASK = 0x00001000; 
        public const int C_TEMP_MASK = 0x00002000;
        public const int C_RESIST_MASK = 0x00003000;
        public const int STRING_VC = 0x000040EE;            // StringVc
        public const int OUT_CONTRACT = 0x000050EE;          // Ç∆Ç¢ÇÒÅA8ÉrÉbÉgÅAÇPÉoÉCÉgÅAÇPÉoÉCÉgÅAéÊìæÅAæãëóç€ÇÕÅÇ¡ÅA4çÄñ⁄Ç¡ÅHb
        public const int CHANNEL_COUNT_MASK = 0x00011000;   // É`ÉÉÉìÉlÉãÉJÉEÉìÉg
        public const int STRING_GAIN = 0x000120EE;          //StringGain
        public const int C_VOLT_PHASE_MASK = 0x00013000;    // ÇoÇ∑ í≤ê≥éˆâ‚éËìô
        public const int C_RESI_CORRECT_CHECK_MASK = 0x00014000;
        public const int C_RESI_CORRECT_CHANG_MASK = 0x00015000;
        public const int C_TEST_MODE_MASK = 0x000AA000;     // ÉeÉXÉgÉÇÅ[Éh
        public const int MEASURE_RESISTANCE = 0x00103000;   // ï˙ì dÇäJénÇ∑ÇÈ/ï˙ì dÇí‚é~Ç∑ÇÈ, 3ÉoÉCÉgÅAÇOãñâ¬Å|Ç³ÇÁÇ…3byteÅ@
        public const int SET_OUT_CONTRACT = 0x00105000;     // Ç∆Ç¢ÇÒÅA*16bitÅAÇgÅöÅBÅAÇgÅöÅBÅAÇPÇÃÇ›Ç™óLå¯Å+1byteÅAÉfÉtÉHÉãÉgñ≥éQèÅ+3byte[00,00,00]
        public const int REMOTE_RESET = 0x003BB000;         // ëäìÆçÏédólÅHë—éGÇ±Ç©ÇÒÅ`Å`Ç 2byte
        public const int SEND_STOP = 0x003EE000;            // í êMí‚é~ * 1byte
        public const int SEND_START = 0x003FF000;           // í êMäJén * 1byte
        public const int GET_CHANNEL = 0x00111000;          // É`ÉÉÉìÉlÉãîªíË
        public const int GET_STRING_GAIN = 0x00112000;      // GET_STRING_GAINê›íËóp
        public const int MODE_MODBUS_SET = 0x003C1000;      // Modebus  * 1byte
        public const int MODE_NORMAL_SET = 0x003C2000;      // Normal   * 1byte
        public const int PERIOD_GETSET = 0x003C3000;           // ñ¢é¿ëï
        public const int IRPERIOD_GETSET = 0x003C4000;         // ñ¢é¿ëï

        public const int DISCHARGE_ALARM_GETSET = 0x003C5000;  // Ç√Ç√Ç¬Ç∑ 8byte
        public const int MODE_DNP_SET = 0x003C6000;         // DNP
        public const int VERSION_GET = 0x003C0000;          // É\ÉtÉgÉoÅ[ÉWÉáÉìîªíË
        public const int UnitMax = 0x003C7000;              // UnitMax
        public const int Deadband = 0x003C8000;             // Deadband

        public const int StartMeasureResistance = 0x004C1000;   // í êMÇÕÇ∆Ç«Ç§Ç?
        public const int EndMeasureResistance = 0x004C2000;     // í êMÇÕÇ∆Ç«Ç§Ç?

        /// <summary>
        /// This is a static member of a static class, so it does not override object.ToString;
        /// callers pass the identifier in explicitly.
        /// </summary>
        public static string ToString(int typeCode)
        {
            // Matching is by exact value. An identifier with anything added to a base, such as
            // C_VOLT_MASK + 5 (0x00001005), falls through to UNKNOWN.
            switch (typeCode)
            {
                case BqmsCanId.SEND_START:
                    return "START";
                case BqmsCanId.SEND_STOP:
                    return "STOP";
                case BqmsCanId.REMOTE_RESET:
                    return "RESET";
                case BqmsCanId.GET_CHANNEL:
                    return "CHANNEL";
                case BqmsCanId.STRING_GAIN:
                // STRING_GAIN and GET_STRING_GAIN give the same label, so the text alone cannot
                // tell which of the two arrived.
                case BqmsCanId.GET_STRING_GAIN: // åÓëtñÌïs?
                    return "STRING_GAIN";
                case BqmsCanId.STRING_VC:
                    return "STRING_VC";
                case BqmsCanId.OUT_CONTRACT:
                    return "OUT_CONTRACT";
                case BqmsCanId.C_VOLT_MASK:
                    return "VOLTAGE";
                case BqmsCanId.C_TEMP_MASK:
                    return "TEMPERATURE";
                case BqmsCanId.C_RESIST_MASK:
                    return "RESISTANCE";
                case BqmsCanId.C_TEST_MODE_MASK:
                    return "TEST";
                case BqmsCanId.C_VOLT_PHASE_MASK: // å¬ìôÇŸÇ«", Ç†Ç§å¬ìôà·Ç§Ç?
                    return "V_PHASE";
                // This shares the RESISTANCE label with C_RESIST_MASK.
                case BqmsCanId.MEASURE_RESISTANCE:
                    return "RESISTANCE";
                // Case labels taken from BqmsSendId must be constants whose values differ from
                // every BqmsCanId label in this switch, or the switch would not compile.
                case BqmsSendId.VOLT_PHASE_MASK: // å¬ìôÇŸÇ«", Ç†Ç§å¬ìôà·Ç§Ç?
                    return "VOLT_PHASE";
                // This gives the same TEST label as C_TEST_MODE_MASK.
                case BqmsSendId.GET_TEST_MODE_DATA:
                    return "TEST";
                case BqmsCanId.MODE_MODBUS_SET:
                    return "MODBUS";
                case BqmsCanId.MODE_DNP_SET:
                    return "DNP";
                case BqmsCanId.MODE_NORMAL_SET:
                    return "NORMAL";
                case BqmsCanId.PERIOD_GETSET:
                    return "PERIOD";
                case BqmsCanId.VERSION_GET:
                    return "VERSION";
                case BqmsCanId.UnitMax:
                    return "UNITMAX";
                case BqmsCanId.Deadband:
                    return "DEADBAND";
                case BqmsCanId.IRPERIOD_GETSET:
                    return "IRPERIOD";
                case BqmsCanId.DISCHARGE_ALARM_GETSET:
                    return "DISCHARGE";
                case BqmsCanId.StartMeasureResistance:
                    return "StartMeasureResistance";
                case BqmsCanId.EndMeasureResistance:
                    return "EndMeasureResistance";
                // Any unlisted value, including zero and negative numbers, yields UNKNOWN rather
                // than an exception.
                default:
                    return "UNKNOWN";
            }
        }
    }
}
