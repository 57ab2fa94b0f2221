namespace Pelbenix.Module.LinkService.Bqms
{
    /// <summary>
    /// 저항값 측정 옵션
    /// </summary>
    public enum MeasuringOption : byte
    {
        /// <summary>
        /// ALL
        /// </summary>
        ALL,

        /// <summary>
        /// Odd
        /// </summary>
        ODD,

        /// <summary>
        /// Even
        /// </summary>
        EVEN,
    }
}
