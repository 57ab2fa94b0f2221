namespace Pelbenix.Bms.Domain
{
    /// <remarks>
    /// Note: 정상/경보/심각 상태
    /// </remarks>
    public enum State : byte
    {
        /// <summary>
        /// The values step by ten for each severity level.
        /// </summary>
        NORMAL  = 00,
        WARNING = 10,
        FAIL    = 20
    }
}
