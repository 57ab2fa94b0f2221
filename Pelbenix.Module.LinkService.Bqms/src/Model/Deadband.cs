namespace Pelbenix.Module.LinkService.Bqms.Model
{
    /// <summary>
    /// 필터링 적용값
    /// </summary>
    public struct Deadband
    {
        /// <summary>
        /// 스트링 전압
        /// </summary>
        public double stringVoltage { get; set; }
        /// <summary>
        /// 스트링 전류
        /// </summary>
        public double stringCurrent { get; set; }
        /// <summary>
        /// 리플 전류
        /// </summary>
        public double rippleCurrent { get; set; }
        /// <summary>
        /// 온도
        /// </summary>
        public double temperature { get; set; }
        /// <summary>
        /// 전지 전압
        /// </summary>
        public double cellVoltage { get; set; }
        /// <summary>
        /// 전지 내부저항
        /// </summary>
        public double cellInternal { get; set; }
    }
}
