namespace Pelbenix.Module.LinkService.Bqms.Model
{
    /// <summary>
    /// Receive Can id (values as in BqmsCanId). The *_MASK and cell ids are base ids: the module
    /// number is in the low byte, which the processor clears before matching.
    /// </summary>
    public static class BqmsReceiveId
    {
        public const int STRING_VC = BqmsCanId.STRING_VC;
        public const int STRING_GAIN = BqmsCanId.STRING_GAIN;
        public const int OUT_CONTRACT = BqmsCanId.OUT_CONTRACT;

        public const int VOLTAGES = BqmsCanId.C_VOLT_MASK;
        public const int TEMPERATURES = BqmsCanId.C_TEMP_MASK;
        public const int RESISTANCE = BqmsCanId.C_RESIST_MASK;
        public const int CHANNEL = BqmsCanId.CHANNEL_COUNT_MASK;
        public const int CELL_VOLT_PHASE = BqmsCanId.C_VOLT_PHASE_MASK;
        public const int CHECK_RESIST_CORRECT_MASK = BqmsCanId.C_RESI_CORRECT_CHECK_MASK;
        public const int SET_RESIST_CORRECT_MASK = BqmsCanId.C_RESI_CORRECT_CHANG_MASK;
        public const int GET_TEST_MODE_MASK = BqmsCanId.C_TEST_MODE_MASK;
    }
}
