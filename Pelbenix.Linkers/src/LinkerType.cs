namespace Pelbenix.Linkers
{
    /// <summary>
    /// 链接类型
    /// </summary>
    public enum LinkerType
    {
        /// <summary>
        /// 未知
        /// </summary>
        UNKNOWN,
        /// <summary>
        /// Tcp链接
        /// </summary>
        TCP,
        /// <summary>
        /// Udp链接
        /// </summary>
        UDP,
        /// <summary>
        /// 串口链接
        /// </summary>
        COM
    }
}
