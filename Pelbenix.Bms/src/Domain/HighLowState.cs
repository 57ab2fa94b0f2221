namespace Pelbenix.Bms.Domain
{
    /// <remarks>
    /// Note: 높은/낮은 것에 대한 경보/심각 상태
    /// </remarks>
    public enum HighLowState : byte
    {
        /// <summary>
        /// Warnings use 9 and 10, critical uses 19 and 20. Low is odd and high is even, and both
        /// sides share the same tens digit for severity.
        /// </summary>
        NORMAL = 0,
        LOW_WARN = 9,
        HIGH_WARN = 10,
        LOW_OVER = 19,
        HIGH_OVER = 20,
    }
}
