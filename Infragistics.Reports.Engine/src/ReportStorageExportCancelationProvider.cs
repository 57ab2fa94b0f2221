/*
 * Stores the export cancel flag in an IReportStorage under the EXPORTCANCELED key rather than in
 * memory, so every provider over the same storage sees the same flag.
 */
namespace Infragistics.Reports.Engine
{
    using Infragistics.Reports.Instance;

    internal class ReportStorageExportCancelationProvider : ICancelationProvider
    {
        internal const string ExportCanceledKey = "EXPORTCANCELED";

        private readonly IReportStorage _reportStorage;

        internal ReportStorageExportCancelationProvider(IReportStorage reportStorage)
        {
            _reportStorage = reportStorage;
        }

        bool ICancelationProvider.Canceled
        {
            get
            {
                // Queried from storage on every read; no value is cached here.
                return _reportStorage.IsTurnedOn(ExportCanceledKey);
            }
            set
            {
                if (value)
                {
                    _reportStorage.TurnOn(ExportCanceledKey);
                }
                else
                {
                    _reportStorage.Turnoff(ExportCanceledKey);
                }
            }
        }
    }
}
