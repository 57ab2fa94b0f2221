using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;


namespace Pelbenix.Module.LinkService.Bqms.Proxy
{
    /// <summary>
    /// multiple bqms를 관리하기위한 Proxy container
    /// </summary>
	public sealed class BqmsProxyContainer : IBqmsProxyContainer
    {
        #region Fields

        /// <summary>
        /// bqms proxy collection in multiple bqms
        /// </summary>
        private readonly ConcurrentDictionary<Guid, BqmsProxy> _proxyMap = new ConcurrentDictionary<Guid, BqmsProxy>();

        #endregion Fields

        /// <summary>
        /// bqms class를 추가한다.
        /// 이함수의 필요성은 guid ==> tag ID, langauge model을 디비로 변경할경우 불필요
        /// </summary>
        public void Add(BqmsProxy bqmsProxy)
        {
            // A second proxy with the same Id replaces the first instead of failing, so the last
            // one added wins.
            _proxyMap.AddOrUpdate(bqmsProxy.Id, bqmsProxy, 
                (guid1, bqmsAgent) => bqmsProxy
                );
        }

        /// <summary>
        /// bqms proxy를 가져온다.
        /// </summary>
        public bool TryGet(Guid proxyId, out BqmsProxy bqmsProxy)
        {
            // Returns false when no proxy has this id, and callers then skip the frame.
            return _proxyMap.TryGetValue(proxyId, out bqmsProxy);
        }


        /// <summary>
        /// bqms proxy를 제거한다.
        /// </summary>
        public bool Remove(Guid proxyId, out BqmsProxy removed)
        {
            // Gives false, with removed set to null, when the id was never added or was already
            // removed.
            return _proxyMap.TryRemove(proxyId, out removed);
        }


        /// <summary>
        /// List 반환
        /// </summary>
        public List<BqmsProxy> ToList()
        {
            // A snapshot copy, so the container may change while the caller walks the list.
            return _proxyMap.Values.ToList();
        }
    }


    /// <summary>
    /// single, make proxy without id
    /// </summary>
    public sealed class SingleBqmsProxyConatiner : IBqmsProxyContainer
    {
        /// <summary>
        /// Holds at most one proxy, and stays null until Add is called.
        /// </summary>
        public BqmsProxy BqmsProxy { get; private set; }

        public void Add(BqmsProxy bqmsProxy)
        {
            BqmsProxy = bqmsProxy;
        }

        /// <summary>
        /// The id is ignored and the result is always true, so on a container where nothing was
        /// added the out value is null while true is still returned.
        /// </summary>
        public bool TryGet(Guid proxyId, out BqmsProxy bqmsProxy)
        {
            bqmsProxy = BqmsProxy;
            return true;
        }

        /// <summary>
        /// The stored proxy is not cleared, so later TryGet calls still return it.
        /// </summary>
        public bool Remove(Guid proxyId, out BqmsProxy removed)
        {
            removed = BqmsProxy;
            return true;
        }



        /// <summary>
        /// List 반환
        /// </summary>
        public List<BqmsProxy> ToList()
        {
            // Always holds one entry, and that entry is null before Add.
            return new List<BqmsProxy> { BqmsProxy };
        }
    }
}
