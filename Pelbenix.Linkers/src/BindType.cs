namespace Pelbenix.Linkers
{
    /// <summary>
    /// 绑定类型
    /// </summary>
    public enum BindType
    {
        /// <summary>
        /// 未知
        /// </summary>
        UNKNOWN,
        /// <summary>
        /// 绑定后自动建立连接，如 Tcp Client、Udp Only、Com 等
        /// </summary>
        CONNECT,
        /// <summary>
        /// 绑定为Listen状态，如 Tcp Server
        /// </summary>
        LISTEN,
        /// <summary>
        /// 绑定后不自动建立连接，如 Tcp Client、Udp All
        /// </summary>
        DECONNECT,
        /// <summary>
        /// 添加到分享接口实现类统一发送和连接，如Udp Shared Listener Client
        /// </summary>
        OPEN
    }
}
