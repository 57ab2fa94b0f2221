/*
 * Keeps proxies in a ConcurrentDictionary keyed by their Guid Id, so concurrent add, lookup and
 * remove calls need no extra locking.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Pelbenix.Module.LinkService.Bds.Proxy
{
    public sealed class BdsProxyContainer : IBdsProxyContainer
    {
        public void Add(BdsProxy bdsProxy)
        {
            // A proxy whose Id is already present replaces the stored one instead of failing.
            _proxyMap.AddOrUpdate(bdsProxy.Id, bdsProxy, (id, existing) => bdsProxy);
        }

        public bool TryGet(Guid proxyId, out BdsProxy bdsProxy)
        {
            return _proxyMap.TryGetValue(proxyId, out bdsProxy);
        }

        public bool Remove(Guid proxyId, out BdsProxy removed)
        {
            return _proxyMap.TryRemove(proxyId, out removed);
        }

        public List<BdsProxy> ToList()
        {
            // Values is a snapshot, so later adds or removes do not change the returned list.
            return _proxyMap.Values.ToList();
        }
        private readonly ConcurrentDictionary<Guid, BdsProxy> _proxyMap = new ConcurrentDictionary<Guid, BdsProxy>();        
    }
}
