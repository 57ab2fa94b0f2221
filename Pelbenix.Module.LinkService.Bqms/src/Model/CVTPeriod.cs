namespace Pelbenix.Module.LinkService.Bqms.Model
{
    /// <summary>
    /// 전압/전류/온도 측정 주기
    /// </summary>
    public struct CVTPeriod
    {
        /// <summary>
        /// 측정 주기 값(0.01초 단위)
        /// </summary>
        public short Value { get; set; }
    }
}
