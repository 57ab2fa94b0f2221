namespace Pelbenix.Module.LinkService.Bqms.Model
{
    /// <summary>
    /// 판별식 알람 임계치
    /// </summary>
    public struct DisAlarm
    {
        /// <summary>
        /// 판별식 recognizing 임계치
        /// </summary>
        public double disrecog { get; set; }
        /// <summary>
        /// 판별식 free 임계치
        /// </summary>
        public double disfree { get; set; }
    }
}
