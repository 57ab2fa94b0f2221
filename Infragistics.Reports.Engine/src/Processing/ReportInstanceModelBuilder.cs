/*
 * Builds the report instance tree in three steps. First the page header and footer sections are
 * processed, measured and registered with the fragments manager. Then a processing cursor walks
 * the body sections, and each produced section is added to the current fragment through
 * StepAction. Finally the fragments are finished, the session is flagged as done and the report
 * data sources are removed. State is shared through the facade's FragmentsManager, ControlModel
 * and CancelationStatus.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Infragistics.Reports.Instance;
using Infragistics.Reports.Logging;

namespace Infragistics.Reports.Engine.Processing
{
    //--------------------------------------------------------------------------

    /// <summary>
    /// A class responsible for wrapping report (run) manipulation as a whole.
    /// </summary>

    [EngineService(typeof(IReportInstanceModelBuilder))]

    class ReportInstanceModelBuilder : ServiceModelFacade<IReportInstanceModelBuilder>, IReportInstanceModelBuilder
    {

        //----------------------------------------------------------------------

        static readonly ILogger Logger = LogManager.GetLogger("Engine");

        //----------------------------------------------------------------------

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportInstanceModelBuilder"/> class.
        /// </summary>
        /// <param name="serviceModel">The service model.</param>
        [ImportingConstructor]
        public ReportInstanceModelBuilder(IServiceModelManager serviceModel)
            : base(serviceModel)
        {
        }

        //----------------------------------------------------------------------

        /// <summary>
        /// Builds the report.
        /// </summary>
        public void BuildReport()
        {
            try
            {
                BuildInit();

                // Only sections that are SectionElement but not PageSection reach the cursor,
                // because BuildInit already builds the page header and footer.
                ProcessingCursor cursor = new ProcessingCursor(
                    ReportModel.ReportDefinition.Sections
                        .Where(BodySection)
                        .Select(e => ControlModel.GetProcessor(e)));

                // Cancellation is checked only between cursor steps, so a step that has started
                // always completes; after cancellation BuildDone still runs.
                while (cursor.HasMore && !this.Canceled)
                {
                    // Each step receives the current available space and StepAction, which appends
                    // the produced section to the current fragment.
                    cursor.Next(this.AvailableSpace, this.StepAction);
                }

                BuildDone();
            }
            catch (InternalEngineException ex)
            {
                // Engine exceptions are logged and rethrown unchanged, so they are not wrapped a
                // second time by the general handler below.
                Logger.Error(LogSR.ReportInstanceModelBuilder_InternalEngineException, ex);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error(LogSR.ReportInstanceModelBuilder_Exception, ex);
                // Any other failure is wrapped with a message built from the report definition,
                // and the original exception is kept as the inner exception.
                throw new InternalProcessorException(new ReportItemProcessorEngineError(ReportModel.ReportDefinition).Message, ex);
            }
        }

        //----------------------------------------------------------------------

        private static bool BodySection(Infragistics.Reports.ReportItem item)
        {
            // For example, a PageHeaderSection is a PageSection and is excluded, while an ordinary
            // body section passes.
            return item is SectionElement
                && !(item is PageSection);
        }

        //----------------------------------------------------------------------

        private Rectangle AvailableSpace
        {
            get
            {
                return ControlModel.AvailableSpace;
            }
        }

        private bool Canceled
        {
            get
            {
                return this.CancelationStatus.IsCanceled;
            }
        }

        //----------------------------------------------------------------------

        private void BuildInit()
        {
            // The header may be null when it is absent, canceled or invisible; the manager stores
            // it as is.
            var ph = this.FragmentsManager.PageHeader = BuildPageSection(this.ReportModel.PageHeader);

            var pf = this.FragmentsManager.PageFooter = BuildPageSection(this.ReportModel.PageFooter);

            // Validation runs only after both page sections are assigned to the fragments manager.
            this.FragmentPaginator.Validate();

            // Header and footer go into the first fragment before any body content is added.
            this.FragmentsManager.AddToCurrentFragment(ph);
            this.FragmentsManager.AddToCurrentFragment(pf);
        }

        private void BuildDone()
        {
            this.FragmentsManager.Finish();
            // The processing-finished flag is set only after the fragments manager has finished.
            this.ReportSession.ProcessingFinished = true;

            //Reports hang on exporting to Word/Excel/PowerPoint
            //Remove ReportDataSource interception for this report as soon as the instance tree is constructed
            DataSourceManager.RemoveReportDataSources();
        }

        /// <summary>
        /// Returns null if the section is missing, processing was canceled, the processor does not
        /// yield an Instance.Section, or the measured section turns out invisible.
        /// </summary>
        private Instance.Section BuildPageSection(PageSection pageSection)
        {
            if (pageSection == null)
                return null;

            if (CancelationStatus.IsCanceled)
                return null;

            IReportItemProcessor processor = ControlModel.GetProcessor(pageSection);

            Instance.Section instance = processor.ProcessItem(AvailableSpace) as Instance.Section;

            if (instance == null)
                return null;

            // The section is measured and relaid out with a fresh displacement manager, so the
            // visibility check below sees the post-layout state.
            var measurer = ControlModel.GetMeasurer(instance);
            measurer.Displacer = new DisplacementManagerForMeasuring();
            measurer.Displacer.NotifyNewInstanceToMeasure(instance);
            measurer.MeasureAndRelayout();

            if (!instance.Visible)
                return null;

            // Exactly one of the two flags can be true, depending on the concrete page-section
            // type.
            instance.BelongsToPageHeader = pageSection is PageHeaderSection;
            instance.BelongsToPageFooter = pageSection is PageFooterSection;

            return instance;
        }

        //----------------------------------------------------------------------

        private void StepAction(Infragistics.Reports.Instance.ReportItem item, ProcessingStatus processingStatus)
        {
            // Null step results are skipped.
            if (item != null)
                this.FragmentsManager.AddToCurrentFragment(item as Instance.Section);
        }

        //----------------------------------------------------------------------
    }
}
