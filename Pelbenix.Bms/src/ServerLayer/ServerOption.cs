using System;
using Pelbenix.BMS;
using Pelbenix.Bms.ServerLayer;

namespace Pelbenix.Bms.ServerLayer
{
    /// <summary>
    /// 서버의 옵션을 관리한다.
    /// </summary>
    public class ServerOption
    {
        /// <summary>
        /// Link key mode
        /// </summary>
        public LinkKeyMode LinkKeyMode { get; set; }

        /// <summary>
        /// Private so the only instance is the one created lazily below.
        /// </summary>
        private ServerOption()
        {
        }

        #region Singleton
        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe initialization, so concurrent first reads still
        /// build a single instance.
        /// </summary>
        private static readonly Lazy<ServerOption> Lazy = new Lazy<ServerOption>(() => new ServerOption());
        /// <summary>
        /// ServerOption singleton instance
        /// </summary>
        public static ServerOption Instance
        {
            get { return Lazy.Value; }
        }
        #endregion
    }
}
