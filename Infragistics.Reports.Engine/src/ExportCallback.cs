/*
 * Holds the completion callback of an asynchronous export, which must not be null, and forwards
 * progress and warning notifications to an optional inner notifier. When that notifier is null,
 * the notifications are dropped.
 */
namespace Infragistics.Reports.Engine
{
    using Infragistics.Reports.Engine.Data;

    internal class ExportCallback : IReportExporterEventsNotifier
    {
        internal ExportCallback(IReportExporterEventsNotifier notifier, IAsyncReportProcessorAction<System.IO.Stream> callback)
        {
            DataContract.NotNull(callback, "callback");

            this.Notifier = notifier;
            this.CompletedCallback = callback;
        }

        /// <summary>
        /// Only stored and exposed here; this class never invokes it.
        /// </summary>
        internal IAsyncReportProcessorAction<System.IO.Stream> CompletedCallback { get; private set; }

        internal IReportExporterEventsNotifier Notifier { get; private set; }

        #region IReportExporterEventsNotifier Members

        /// <summary>
        /// The arguments are passed through unchanged.
        /// </summary>
        public void NotifyExportProgress(int elementsProcessed, int totalElements, bool isSaving)
        {
            if (this.Notifier != null)
            {
                this.Notifier.NotifyExportProgress(elementsProcessed, totalElements, isSaving);
            }
        }

        public void NotifyExportWarning(System.Exception warning)
        {
            if (this.Notifier != null)
            {
                this.Notifier.NotifyExportWarning(warning);
            }
        }
        #endregion
    }
}
