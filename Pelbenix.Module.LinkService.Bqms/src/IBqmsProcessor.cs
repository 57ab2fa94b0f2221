using Pelbenix.Can;
using Pelbenix.Linkers;

namespace Pelbenix.Module.LinkService.Bqms
{
    /// <summary>
    /// Bqms langage mode or propxy등의 canbuffer data를 가공, 출력하기 위한 interface
    /// </summary>
    public interface IBqmsProcessor
    {
        /// <summary>
        /// The canBuffers are for the given linker and are handled in order, each with its own
        /// event.
        /// </summary>
        void DoProcess(ILinker linker, CanBuffer[] canBuffers);
    }
}
