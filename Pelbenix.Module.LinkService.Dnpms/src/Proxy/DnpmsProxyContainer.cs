/*
 * Thread-safe registry of proxies keyed by their Id, backed by a ConcurrentDictionary. ToList
 * returns a snapshot that callers can iterate while the map changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Pelbenix.Module.LinkService.Dnpms.Proxy
{
    public class DnpmsProxyContainer
    {
        private readonly ConcurrentDictionary<Guid, DnpmsProxy> _proxyMap = new ConcurrentDictionary<Guid, DnpmsProxy>();

        public void Add(DnpmsProxy dnpmsProxy)
        {
            // Adding an Id that is already present overwrites the stored proxy. The displaced
            // proxy is neither returned nor released.
            _proxyMap.AddOrUpdate(dnpmsProxy.Id, dnpmsProxy, (id, existing) => dnpmsProxy);
        }

        public bool TryGet(Guid proxyId, out DnpmsProxy dnpmsProxy)
        {
            return _proxyMap.TryGetValue(proxyId, out dnpmsProxy);
        }

        public bool Remove(Guid proxyId, out DnpmsProxy removed)
        {
            return _proxyMap.TryRemove(proxyId, out removed);
        }

        public List<DnpmsProxy> ToList()
        {
            return _proxyMap.Values.ToList();
        }

        public void Clear()
        {
            _proxyMap.Clear();
        }
    }
}
