using System.IO;

namespace Pelbenix.Linkers
{
    /// <summary>
    /// 读取消息体
    /// </summary>
    public interface IReadMessage
    {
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
        /// 重新设置大小为0
        /// </summary>
        void Reset();

        /// <summary>
        /// 重新设置缓冲区大小，并保留remain个字节尾部数据
        /// </summary>
        /// <param name="remain"></param>
        void Reset(int remain);

        /// <summary>
        /// 获取或设置远程访问器，用来监测地址
        /// </summary>
        object RemoteInfo { get; set; }

        /// <summary>
        /// 获取或设置内存流
        /// </summary>
        MemoryStream Memory { get; }

        /// <summary>
        /// 保存到内存
        /// </summary>
        void SaveToMemory();

        /// <summary>
        /// 移动到内存的头部
        /// </summary>
        void MemoryAlignment(int position, int size);
    }
}
