namespace Pelbenix.Module.LinkService.Bqms.Model
{
    /// <summary>
    /// IR 주기
    /// </summary>
    public struct IRPeriod
    {
        /// <summary>
        /// IR 주기 값 (0.01초 단위)
        /// </summary>
        public short Value { get; set; }
    }
}
