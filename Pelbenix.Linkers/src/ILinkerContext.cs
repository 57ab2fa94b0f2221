namespace Pelbenix.Linkers
{
    /// <summary>
    /// 链接器上下文
    /// </summary>
    public interface ILinkerContext
    {
        // appname,type,connect[bindtype],localip,localport,remoteip,remoteport
        // tcp server  insts.tcp.server,tcp,listen,127.0.0.1,6567,127.0.0.1,6767
        // tcp client  insts.tcp,tcp,connect,127.0.0.1,6567,127.0.0.1,6767
        // tcp any     insts.tcp,tcp,deconnect,127.0.0.1,6567,127.0.0.1,6767
        // udp         insts.udp,udp,connect,127.0.0.1,6567,127.0.0.1,6767
        // udp any     insts.udp,udp,deconnect,127.0.0.1,6567,127.0.0.1,6767
        // udp shared  insts.udp.linker,udp,open,127.0.0.1,6567,127.0.0.1,6767
        // udp shared  insts.udp.listener,udp,listener,127.0.0.1,6567,127.0.0.1,6767

        /// <summary>
        /// 注册应用程序
        /// </summary>
        /// <param name="appName">应用程序名</param>
        /// <param name="strArgs">参数</param>
        void RegistApp(string appName, string strArgs);

        /// <summary>
        /// 加载配置文件
        /// </summary>
        void LoadConfiguration();

        /// <summary>
        /// 加载配置文件
        /// </summary>
        void LoadConfiguration(string path);

        /// <summary>
        /// 创建应用程序链接器
        /// </summary>
        /// <param name="appName">应用程序名</param>
        /// <returns></returns>
        ILinker CreateLinker(string appName);

        /// <summary>
        /// 创建单次使用链接器
        /// </summary>
        /// <param name="strArgs">参数，格式：type,connect[bindtype],localip,localport,remoteip,remoteport</param>
        /// <returns></returns>
        ILinker CreateSingleUseLinker(string strArgs);

        /// <summary>
        /// 尝试获取一个链接器
        /// </summary>
        /// <param name="handle">链接器句柄</param>
        /// <param name="linker">链接器</param>
        /// <returns></returns>
        bool TryGetLinker(int handle, out ILinker linker);

        /// <summary>
        /// 获取链接事件管理器
        /// </summary>
        /// <param name="name">链接事件管理器名字</param>
        /// <returns></returns>
        ListenManager GetListenManager(string name);

        /// <summary>
        /// 获取链接池纵览
        /// </summary>
        /// <param name="idle">空闲数</param>
        /// <param name="total">总链接数</param>
        void GetLinkerOverview(out int idle, out int total);

        /// <summary>
        /// 获取监听器纵览
        /// </summary>
        /// <param name="idle">空闲数</param>
        /// <param name="total">总链接数</param>
        void GetListenerOverview(out int idle, out int total);

        /// <summary>
        /// 关闭所有链接并重置服务
        /// </summary>
        void Reset();
    }
}
