/*
 * Abstraction over the proxy registry: add or replace, look up, remove, and snapshot proxies by
 * Guid.
 */
using System;
using System.Collections.Generic;

namespace Pelbenix.Module.LinkService.Bds.Proxy
{
    public interface IBdsProxyContainer
    {
        void Add(BdsProxy bdsProxy);

        bool TryGet(Guid proxyId, out BdsProxy bdsProxy);

        bool Remove(Guid proxyId, out BdsProxy removed);

        List<BdsProxy> ToList();
    }
}
