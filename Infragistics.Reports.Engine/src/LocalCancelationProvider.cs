/*
 * Keeps the cancel flag in this instance's memory; the flag starts false.
 */
namespace Infragistics.Reports.Engine
{
    using Infragistics.Reports.Instance;

    internal class LocalCancelationProvider : ICancelationProvider
    {
        bool ICancelationProvider.Canceled { get; set; }
    }
}
