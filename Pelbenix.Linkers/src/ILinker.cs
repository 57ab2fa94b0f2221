using System;
using Pelbenix.Linkers.LinkInfos;
using Pelbenix.Linkers.Delegates;

namespace Pelbenix.Linkers
{
    /// <summary>
    /// 链接器接口
    /// </summary>
    public interface ILinker
    {
        /// <summary>
        /// 链接完成事件
        /// </summary>
        event LinkHandler LinkCompleted;

        /// <summary>
        /// 链接关闭事件
        /// </summary>
        event LinkHandler LinkClosed;

        /// <summary>
        /// 链接释放事件
        /// </summary>
        event LinkHandler LinkReleasing;

        /// <summary>
        /// 链接读取完成
        /// </summary>
        event MsgReadedHandler ReadCompleted;

        /// <summary>
        /// 链接写入完成
        /// </summary>
        event MsgWritedHandler WriteCompleted;

        /// <summary>
        /// 获取链接器名
        /// </summary>
        string LinkerName { get; }

        /// <summary>
        /// 链接器句柄
        /// </summary>
        int Handle { get; }

        /// <summary>
        /// 获取链接连接信息
        /// </summary>
        ILinkInfo LinkInfo { get; }

        /// <summary>
        /// 获取是否启用
        /// </summary>
        bool IsEnable { get; }

        /// <summary>
        /// 获取是否已链接
        /// </summary>
        bool IsLinked { get; }

        /// <summary>
        /// 获取是否可发送(已链接或已绑定)
        /// </summary>
        bool CanSend { get; }

        /// <summary>
        /// 设置或获取标签ID
        /// </summary>
        Guid TagId { get; set; }

        /// <summary>
        /// 获取是否为监听器
        /// </summary>
        bool IsListener { get; }

        /// <summary>
        /// 获取链接最后产生的异常
        /// </summary>
        Exception LastException { get; }

        /// <summary>
        /// 关键字匹配（唯一性）
        /// </summary>
        string Keyword { get; }

        /// <summary>
        /// 短关键字匹配
        /// </summary>
        string ShortKeyword { get; }

        /// <summary>
        /// 句柄关键字，监听则为监听句柄，客户端则为客户端句柄关键字
        /// </summary>
        string HandleKeyword { get; }

        /// <summary>
        /// 启动链接
        /// </summary>
        bool Link();

        /// <summary>
        /// 关闭链接
        /// </summary>
        void Release();

        /// <summary>
        /// 写入消息
        /// </summary>
        /// <param name="writeMsg"></param>
        void WriteMessage(IWriteMessage writeMsg);

        /// <summary>
        /// 读取消息包
        /// </summary>
        /// <param name="readMsg"></param>
        void ReadMessage(IReadMessage readMsg);

        /// <summary>
        /// 输出信息
        /// </summary>
        /// <returns></returns>
        string ToLinkerString();

        /// <summary>
        /// 匹配到通道链接器上了
        /// </summary>
        /// <returns></returns>
        string ToChannelString();

        /// <summary>
        /// 输出链接器和通道信息
        /// </summary>
        /// <returns></returns>
        string ToString();
    }
}
