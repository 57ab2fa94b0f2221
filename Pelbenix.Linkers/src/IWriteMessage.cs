namespace Pelbenix.Linkers
{
    /// <summary>
    /// 写入消息体
    /// </summary>
    public interface IWriteMessage
    {
        /* writemessage只提供写部分接口，readmessage则只提供读取部分接口 */
        /// <summary>
        /// 写入数据时回调，这样做的目的是可以多次引用同一份消息复制
        /// 这样做的好处是避免消息自我check&write
        /// 存在问题：有写入状态，使当前消息只能在当前写入回调完成后才能再次给写入回调使用
        /// </summary>
        /// <param name="linker"></param>
        void Write(ILinker linker);

        /// <summary>
        /// 获取或设置偏移量
        /// </summary>
        int Offset { get; set; }

        /// <summary>
        /// 获取或设置消息体大小
        /// </summary>
        int MsgSize { get; set; }

        /// <summary>
        /// 获取或设置字节数组
        /// </summary>
        byte[] MessageData { get; set; }

        /// <summary>
        /// 获取或设置远程访问器，用来监测地址
        /// </summary>
        object RemoteInfo { get; set; }

        /// <summary>
        /// Tag
        /// </summary>
        object Tag { get; set; }
    }
}
