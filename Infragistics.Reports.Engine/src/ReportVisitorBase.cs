/*
 * Base visitor that turns a walk over report items into rendering calls on an IDocument: each
 * VisitEnter calls Document.BeginRender and each VisitLeave calls Document.EndRender for the same
 * item. VisitReport drives a whole export by requesting pages 1 to TotalPages from the report
 * processor. It then blocks until the asynchronous page callback has visited them, reporting
 * progress per page. Cancelation is checked after each page through the optional
 * CancelationProvider, and derived classes supply the parameterless VisitEnter and VisitLeave.
 */
namespace Infragistics.Reports.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading;
    using Infragistics.Reports.Instance;
    using Infragistics.Reports.Logging;

    internal abstract class ReportVisitorBase : IReportItemVisitorWithTotalPages
    {
        /// <summary>
        /// Receives one progress call per exported page, so it must not be null when VisitReport
        /// runs.
        /// </summary>
        protected readonly IReportExporterEventsNotifier ExporterEventsNotifier;
        protected readonly IReportProcessor ReportProcessor;
        protected readonly IDocument Document;

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportVisitorBase"/> class.
        /// </summary>
        /// <param name="reportProcessor">The report processor.</param>
        /// <param name="document">The document used for rendering.</param>
        /// <param name="exporterEventsNotifier">The notifier that receives the export progress.</param>
        protected ReportVisitorBase(IReportProcessor reportProcessor, IDocument document, IReportExporterEventsNotifier exporterEventsNotifier)
        {
            this.ReportProcessor = reportProcessor;
            this.Document = document;
            this.ExporterEventsNotifier = exporterEventsNotifier;
        }

        #endregion

        #region Public Members

        public ICancelationProvider CancelationProvider { get; set; }

        public abstract void VisitEnter();

        public abstract void VisitLeave();

        #region IReportItemVisitor Members

        /// <summary>
        /// Virtual so that derived visitors can add work around rendering a page.
        /// </summary>
        public virtual void VisitEnter(Page page)
        {
            this.Document.BeginRender(page);
        }

        public virtual void VisitLeave(Page page)
        {
            this.Document.EndRender(page);
        }

        public virtual void VisitEnter(Section section)
        {
            this.Document.BeginRender(section);         
        }

        public virtual void VisitLeave(Section section)
        {
            this.Document.EndRender(section);
        }

        public virtual void VisitEnter(Label label)
        {
            this.Document.BeginRender(label);            
        }

        public virtual void VisitLeave(Label label)
        {
            this.Document.EndRender(label);
        }

        public virtual void VisitEnter(Table table)
        {
            this.Document.BeginRender(table);            
        }

        public virtual void VisitLeave(Table table)
        {
            this.Document.EndRender(table);
        }

        public virtual void VisitEnter(TableRecord tableRecord)
        {
            this.Document.BeginRender(tableRecord);
        }

        public virtual void VisitLeave(TableRecord tableRecord)
        {
            this.Document.EndRender(tableRecord);
        }

        public virtual void VisitEnter(TableRecordField tableRecordField)
        {
            this.Document.BeginRender(tableRecordField);            
        }

        public virtual void VisitLeave(TableRecordField tableRecordField)
        {
            this.Document.EndRender(tableRecordField);
        }

        public virtual void VisitEnter(Image image)
        {
            this.Document.BeginRender(image);            
        }

        public virtual void VisitLeave(Image image)
        {
            this.Document.EndRender(image);
        }

        public virtual void VisitEnter(HorizontalLine horizontalLine)
        {
            this.Document.BeginRender(horizontalLine);            
        }

        public virtual void VisitLeave(HorizontalLine horizontalLine)
        {
            this.Document.EndRender(horizontalLine);
        }
        
        #region IVisitor<Chart> Members

        /// <summary>
        /// Unlike the other item visits, the Chart and Fragment ones are not virtual, so derived
        /// visitors cannot override them.
        /// </summary>
        public void VisitEnter(Chart chart)
        {
            this.Document.BeginRender(chart);            
        }

        public void VisitLeave(Chart chart)
        {
            this.Document.EndRender(chart);
        }

        #endregion

        #region IVisitor<Fragment> Membders

        public void VisitEnter(Fragment fragment)
        {
            this.Document.BeginRender(fragment);            
        }

        public void VisitLeave(Fragment fragment)
        {
            this.Document.EndRender(fragment);
        }

        #endregion

        #endregion // IReportItemVisitor

		#endregion // Public Members

        #region IReportItemVisitorWithTotalPages Properties
        /// <summary>
        /// Must be set before VisitReport, which uses it both for the requested page range and as
        /// the progress total.
        /// </summary>
        public int TotalPages
        {
            get;
            set;
        }
        #endregion // IReportItemVisitorWithTotalPages Properties

        #region VisitReport
        protected virtual void VisitReport(IVisited visited)
        {
            // Pages are requested only after processing has ended; otherwise this throws.
            if (!this.ReportProcessor.HasEndedProcessing())
            {
                throw new InternalEngineException(SR.ScenarioNotImplementedErrorMsg);
            }

            // The event lets the synchronous caller wait for the asynchronous page callback.
            using (var doneVisiting = new ManualResetEvent(initialState: false))
            {
                // For example, TotalPages 12 gives the range string "1-12".
                string range = string.Format(CultureInfo.InvariantCulture, "1-{0}", this.TotalPages);

                Action<IEnumerable<Page>> handlePagesAction = (pages) =>
                                                                  {
                                                                      this.ExportPages(visited, doneVisiting, pages, this.TotalPages);
                                                                  };

                // AsyncError rethrows the processor's exception on whatever thread reports it.
                var paReceivePages = new AsyncReportProcessorAction<IEnumerable<Page>>
                {
                    Result = handlePagesAction,
                    AsyncError = (ex) => { throw ex; }
                };

                // The processor delivers the pages to handlePagesAction, which runs ExportPages.
                this.ReportProcessor.GetPageRange(range, paReceivePages);

                // Blocks the calling thread until ExportPages sets the event after its last page.
                doneVisiting.WaitOne();
            }
        }

        private void ExportPages(IVisited visited, ManualResetEvent doneVisiting, IEnumerable<Page> pages, int pageCount)
        {
            if (pages == null)
            {
                return;
            }

            // Each page is logged under the Engine/Export logger before it is visited.
            ILogger logger = LogManager.GetLogger("Engine", "Export");

            int pagesExported = 0;
            foreach (Page page in pages)
            {
                logger.InfoFormatted(LogSR.ReportVisitorBase_ExportingPage, page);

                visited.Accept(page);

                // Cancelation is checked after the page is rendered, so a canceled export still
                // finishes the current page but reports no progress for it.
                if (this.CancelationProvider != null)
                {
                    if (this.CancelationProvider.Canceled)
                    {
                        break;
                    }

                    // The pre-increment makes the count one-based: with three pages the notifier
                    // sees 1/3, 2/3 and 3/3.
                    this.ExporterEventsNotifier.NotifyExportProgress(++pagesExported, pageCount, isSaving: false);
                }
                else
                {
                    this.ExporterEventsNotifier.NotifyExportProgress(++pagesExported, pageCount, isSaving: false);
                }
            }

            // Also set when the loop breaks on cancel, so VisitReport stops waiting either way.
            doneVisiting.Set();
        }
        #endregion VisitReport
    }
}
