using Pelbenix.Linkers;

namespace Pelbenix.Module.LinkService.Bqms
{
    /// <summary>
    /// lb-3000용 linkService
    /// </summary>
	public interface IBqmsLinkService : ILinkService
    {
        /// <summary>
        /// sender를 가져옴
        /// </summary>
        IBqmsSender Sender { get; }
    }
}
