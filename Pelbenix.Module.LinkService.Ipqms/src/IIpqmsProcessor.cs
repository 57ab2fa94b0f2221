/*
 * Defines a contract for handlers that act on an IpqmsProxy through one DoProcess call.
 */
using Pelbenix.Module.LinkService.Ipqms.Proxy;

namespace Pelbenix.Module.LinkService.Ipqms
{
    public interface IIpqmsProcessor
    {
        void DoProcess(IpqmsProxy proxy);
    }
}
