namespace Pelbenix.Bms.Domain
{
    /// <summary>
    /// Note: 통계의 종류
    /// </summary>
    public enum StatisticType
    {
        /// <summary>
        /// Types of statistic, one for each measured cell quantity.
        /// </summary>
        UNKNOWN             = 0,
        CELL_VOLT           = 1,
        CELL_TEMP           = 2,
        CELL_RESISTANCE     = 3
    }
}
