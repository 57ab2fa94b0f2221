/*
 * Keeps a registry of link settings by name and pools of Linker and Listener objects keyed by
 * integer handle. Settings enter through RegistApp or configuration files. CreateLinker looks them
 * up, builds a channel for the transport and bind type, and returns a listener or a linker,
 * reusing a released object when an idle handle exists. Released objects stay in their maps and
 * only their handles are pushed back. A lazily created Default instance is provided, but the
 * handle counters are static and shared by every instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Xml.XPath;
using NLog;
using Pelbenix.Linkers.Channels;
using System.IO;

namespace Pelbenix.Linkers
{
    public class LinkerContext : ILinkerContext
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Numbers single-use linker names; being static, it counts across all instances.
        /// </summary>
        private static int SingleUseCnt = 0;

        private const string DefaultXmlFileName = "Linker.xml";
        private const string DefaultConfigFileName = "Linker.config";

        //linkinfo --> linker
        private readonly ConcurrentDictionary<string, ILinkInfo> _linkInfos = new ConcurrentDictionary<string, ILinkInfo>();

        /// <summary>
        /// Handles of released linkers, popped last-in first-out when a new linker is needed.
        /// </summary>
        private readonly ConcurrentStack<int> _idleLinkerHandles = new ConcurrentStack<int>();
        /// <summary>
        /// Every linker created by this context, idle or in use, by handle; entries are never
        /// removed here.
        /// </summary>
        private readonly ConcurrentDictionary<int, Linker> _linkerMap = new ConcurrentDictionary<int, Linker>();
        /// <summary>
        /// Linker handles count up from 1 and listener handles count down from -1, so the two never
        /// collide.
        /// </summary>
        private static int _nextlinkerHandle = 0;

        //create listener, receive linker
        private readonly ConcurrentStack<int> _idleListenerHandles = new ConcurrentStack<int>();
        private readonly ConcurrentDictionary<int, Listener> _listenerMap = new ConcurrentDictionary<int, Listener>();
        private static int _nextListenerHandle = 0;


        public void RegistApp(string appName, string strArgs)
        {
            // Any failure, including a parse error or a duplicate name, is rethrown wrapped with
            // the name and the raw arguments.
            try
            {
                log.Trace("LinkerName 등록 : {0}, {1}", appName, strArgs);
                ILinkInfo linkInfo = AppInfo.Parse(appName, strArgs);
                RegistApp(linkInfo);
            }
            catch (Exception ex)
            {
                throw new LinkerRegistException(string.Format("Linker [{0}]등록에 실패했습니다. args : {1}", appName, strArgs), ex);
            }
        }

        public void LoadConfiguration()
        {
            // Linker.config is preferred over Linker.xml. Both are relative paths resolved against
            // the process's current directory, and if neither exists nothing is loaded and no
            // error is raised.
            if (File.Exists(DefaultConfigFileName))
            {
                this.LoadConfiguration(DefaultConfigFileName);
            }
            else if (File.Exists(DefaultXmlFileName))
            {
                this.LoadConfiguration(DefaultXmlFileName);
            }
        }

        public void LoadConfiguration(string path)
        {
            try
            {
                log.Trace("Load configuration file : {0}", path);

                if (path == null || !File.Exists(path))
                {
                    throw new LinkerRegistException(string.Format("Configuration File not found : {0}", path));
                }

                XPathDocument doc = new XPathDocument(path);
                XPathNavigator navi = doc.CreateNavigator();
                // Each Linker element under LinkerConfig/Linkers is registered in document order;
                // if one fails, the ones before it stay registered and the rest are skipped.
                XPathNodeIterator nodeIter = navi.Select("/LinkerConfig/Linkers/Linker");

                log.Trace("find {0} 'Linker' node ", nodeIter.Count);

                foreach (XPathNavigator node in nodeIter)
                {
                    log.Trace(node);
                    ILinkInfo linkInfo = AppInfo.DeSerialize(node);
                    this.RegistApp(linkInfo);
                }

            }
            catch (Exception ex)
            {
                // The file-not-found exception above is thrown inside the try, so it too arrives
                // wrapped.
                throw new LinkerRegistException(string.Format("{0} 파일 로드에 실패했습니다.", path), ex);
            }
        }

        private void RegistApp(ILinkInfo linkInfo)
        {
            if (linkInfo == null)
            {
                throw new LinkerRegistException("couldn't Regist linkinfo that is null.");
            }
            // Names are unique: TryAdd fails for an existing name and the first registration is
            // kept.
            if (!_linkInfos.TryAdd(linkInfo.LinkerName, linkInfo))
            {
                throw new LinkerRegistException(string.Format("Couldn't Regist {0} that is duplicated.", linkInfo.LinkerName));
            }
            log.Debug("Regist {0}, Total {1}\n{2}", linkInfo.LinkerName, _linkInfos.Count, linkInfo);
        }

        public ILinker CreateLinker(string appName)
        {
            ILinkInfo linkInfo = null;
            IChannel channel = null;

            // Unknown names throw a LinkerException; the lookup is exact, so names are
            // case-sensitive.
            log.Debug("Try Create Linker \"{0}\"", appName);

            //Linkinfo 가져오기
            if (!_linkInfos.TryGetValue(appName, out linkInfo))
            {
                throw new LinkerException(string.Format("Couldn't find LinkInfo of \"{0}\"", appName));
            }

            //channel 가져오기
            if (!TryCreateChannel(linkInfo, out channel))
            {
                throw new LinkerException(string.Format("Couldn't find Channel of \"{0}\"\n{1}", appName, linkInfo));
            }

            //linker 생성하기
            if (linkInfo.BindType == BindType.LISTEN)
            {
                // A LISTEN bind type yields a Listener; any other falls through to a plain Linker.
                return CreateListener(channel);
            }

            return CreateLinker(channel);
        }


        public ILinker CreateSingleUseLinker(string strArgs)
        {
            // Example: the fifth call names its settings SingleUse005. The settings are parsed but
            // never added to the registry, so they cannot be created again by name.
            int id = Interlocked.Increment(ref SingleUseCnt);
            string appName = string.Format("SingleUse{0:000}", id);

            try
            {
                log.Trace("SingleUse Linker 생성 : {0}, {1}", appName, strArgs);
                ILinkInfo linkInfo = AppInfo.Parse(appName, strArgs);

                //channel 가져오기
                IChannel channel = null;

                if (!TryCreateChannel(linkInfo, out channel))
                {
                    throw new LinkerException(string.Format("Couldn't find Channel of \"{0}\"\n{1}", appName, linkInfo));
                }

                //linker 생성하기
                if (linkInfo.BindType == BindType.LISTEN)
                {
                    return CreateListener(channel);
                }

                return CreateLinker(channel);
            }
            catch (Exception ex)
            {
                throw new LinkerRegistException(string.Format("Linker [{0}]생성에 실패했습니다. args : {1}", appName, strArgs), ex);
            }
        }

        /// <summary>
        /// This also finds released linkers, because released entries stay in the map; check
        /// IsEnable before use.
        /// </summary>
        public bool TryGetLinker(int handle, out ILinker linker)
        {
            Linker linkerObj = null;
            if (_linkerMap.TryGetValue(handle, out linkerObj))
            {
                linker = linkerObj;
                return true;
            }

            linker = null;
            return false;
        }

        /// <summary>
        /// Builds a new ListenManager on each call, passing this context and the name.
        /// </summary>
        public ListenManager GetListenManager(string name)
        {
            return new ListenManager(this, name);
        }

        /// <summary>
        /// TCP picks a listening or connecting channel by bind type, while UDP and serial ignore
        /// it. The casts need TCP and UDP settings to be NetLinkInfo and serial ones ComLinkInfo,
        /// as ParseInfoDic produces them. Any other LinkerType yields false.
        /// </summary>
        private bool TryCreateChannel(ILinkInfo linkInfo, out IChannel channel)
        {
            if (linkInfo.LinkerType == LinkerType.TCP)
            {
                if (linkInfo.BindType == BindType.LISTEN)
                {
                    channel = new TcpListenChannel((Linkers.LinkInfos.NetLinkInfo)linkInfo);
                }
                else
                {
                    channel = new TcpChannel((Linkers.LinkInfos.NetLinkInfo)linkInfo);
                }

                return true;
            }

            if (linkInfo.LinkerType == LinkerType.UDP)
            {
                channel = new UdpChannel((Linkers.LinkInfos.NetLinkInfo)linkInfo);
                return true;
            }

            if (linkInfo.LinkerType == LinkerType.COM)
            {
                channel = new SerialChannel((Linkers.LinkInfos.ComLinkInfo)linkInfo);
                return true;
            }

            channel = null;
            return false;
        }


        internal Linker CreateLinker(IChannel channel)
        {
            int handleId = 0;
            Linker ret = null;

            log.Debug("Create Linker by channel\n{0}", channel);

            // A popped handle whose object is missing from the map is logged and dropped, and a
            // fresh linker is allocated instead. If ReuseLinker throws, for instance because that
            // linker is still enabled, the exception is logged as fatal and rethrown.
            if (_idleLinkerHandles.TryPop(out handleId))
            {
                // Count + 1 reports the pool size before this pop.
                log.Debug("Get Linker({0}) from Idle pool({1}).", handleId, _idleLinkerHandles.Count + 1);

                if (this._linkerMap.TryGetValue(handleId, out ret))
                {
                    log.Debug("Find Linker({0}) in map.", handleId);
                    try
                    {
                        ret.ReuseLinker(channel);
                        return ret;
                    }
                    catch (Exception ex)
                    {
                        if (log.IsFatalEnabled)
                        {
                            log.Fatal(ex);
                        }
                        throw;
                    }
                }

                log.Warn("Couldn't find Linker({0}) in map.", handleId);
            }

            //allocate linker
            handleId = Interlocked.Increment(ref _nextlinkerHandle);
            log.Debug("Create new Linker({0}).", handleId);

            ret = new Linker(this, channel, handleId);
            // Handles come from an ever-increasing counter, so adding a fresh handle is expected
            // to succeed.
            this._linkerMap.TryAdd(handleId, ret);

            LogingLinkerInformation();

            return ret;
        }

        internal void ReleaseLinker(Linker linker)
        {
            log.Debug("Linker({0}) push in Idle.", linker.Handle);
            // Only the handle is queued; the linker remains in _linkerMap for reuse.
            this._idleLinkerHandles.Push(linker.Handle);

            LogingLinkerInformation();
        }

        public void GetLinkerOverview(out int idle, out int total)
        {
            // The two counts are read separately, not as one snapshot.
            idle = _idleLinkerHandles.Count;
            total = _linkerMap.Count;
        }

        private void LogingLinkerInformation()
        {
            log.Debug("Linkers Information. idle {0}, total {1}", _idleLinkerHandles.Count, _linkerMap.Count);
        }

        private Listener CreateListener(IChannel channel)
        {
            int handleId = 0;
            Listener ret = null;

            log.Debug("Create Listener by channel\n{0}", channel);

            // Uses the same pooling as for linkers: pop an idle handle and reuse the mapped
            // Listener through ReuseListener, or else allocate a new one.
            if (_idleListenerHandles.TryPop(out handleId))
            {
                log.Debug("Get Listener({0}) from Idle pool({1}).", handleId, _idleListenerHandles.Count + 1);

                if (this._listenerMap.TryGetValue(handleId, out ret))
                {
                    log.Debug("Find Listener({0}) in map.", handleId);
                    try
                    {
                        ret.ReuseListener(channel);
                        return ret;
                    }
                    catch (Exception ex)
                    {
                        if (log.IsFatalEnabled)
                        {
                            log.Fatal(ex);
                        }
                        throw;
                    }
                }

                log.Warn("Couldn't find Linstener({0}) in map.", handleId);
            }

            //allocate listener
            handleId = Interlocked.Decrement(ref _nextListenerHandle);
            log.Debug("Create new Listener({0}).", handleId);

            ret = new Listener(this, channel, handleId);
            this._listenerMap.TryAdd(handleId, ret);

            LogingListenerInformation();

            return ret;
        }

        /// <summary>
        /// The listener stays in _listenerMap; only its handle returns to the idle stack.
        /// </summary>
        internal void ReleaseListener(Listener listener)
        {
            log.Debug("Linker({0}) push in Idle.", listener.Handle);
            this._idleListenerHandles.Push(listener.Handle);

            LogingListenerInformation();
        }

        public void GetListenerOverview(out int idle, out int total)
        {
            idle = _idleListenerHandles.Count;
            total = _listenerMap.Count;
        }

        public void Reset()
        {
            // Releases every pooled linker and listener, and already released ones only log a
            // warning. The maps keep their objects, but clearing the registry makes CreateLinker
            // by name fail until settings are registered again.
            foreach (KeyValuePair<int, Linker> pair in _linkerMap)
            {
                pair.Value.Release();
            }

            foreach (KeyValuePair<int, Listener> pair in _listenerMap)
            {
                pair.Value.Release();
            }

            _linkInfos.Clear();
        }


        private void LogingListenerInformation()
        {
            log.Debug("Listener Information. idle {0}, total {1}", _idleListenerHandles.Count, _listenerMap.Count);
        }


        //싱글톤
        private static readonly Lazy<LinkerContext> lazy = new Lazy<LinkerContext>(() => new LinkerContext());
        /// <summary>
        /// Lazy creates the shared instance once, on first access, in a thread-safe way.
        /// </summary>
        public static LinkerContext Default
        {
            get
            {
                return lazy.Value;
            }
        }
    }
}
