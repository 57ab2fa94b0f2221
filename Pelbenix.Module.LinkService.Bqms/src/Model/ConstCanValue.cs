namespace Pelbenix.Module.LinkService.Bqms.Model
{
    /// <summary>
    /// const가 없어서 처리 
    /// </summary>
    static class ConstCanValue
    {
        /// <summary>
        /// over flow
        /// </summary>
        public const int OVER_FLOW = 0x7F_FF_FF;

    }
}
