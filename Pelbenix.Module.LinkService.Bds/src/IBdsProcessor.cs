/*
 * Declares the one entry point a processor uses to handle a proxy.
 */
using Pelbenix.Module.LinkService.Bds.Proxy;

namespace Pelbenix.Module.LinkService.Bds
{
    public interface IBdsProcessor
    {
        void DoProcess(BdsProxy proxy);
    }
}
