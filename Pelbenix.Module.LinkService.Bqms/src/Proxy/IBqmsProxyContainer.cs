using System;
using System.Collections.Generic;

namespace Pelbenix.Module.LinkService.Bqms.Proxy
{
    /// <summary>
    /// bqmsProxy를 가지고 있는 인터페이스
    /// ProxyContainer는 guid로만 관리하는 방식을 벗어나서
    /// 여러개의 bqms or cvm을 langage mode 및 db로 관리할때도 필요함.
    /// </summary>
    public interface IBqmsProxyContainer
    {
        /// <summary>
        /// bqms class를 추가한다.
        /// </summary>
        void Add(BqmsProxy bqmsProxy);

        /// <summary>
        /// bqms proxy를 가져온다.
        /// </summary>
        bool TryGet(Guid proxyId, out BqmsProxy bqmsProxy);

        /// <summary>
        /// bqms proxy를 제거한다.
        /// </summary>
        bool Remove(Guid proxyId, out BqmsProxy removed);

        /// <summary>
        /// 컬렉션 반환
        /// </summary>
        List<BqmsProxy> ToList();
    }
}
