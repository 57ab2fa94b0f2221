/*
 * Produces a visible page break instance at the top of the given boundaries; only the vertical
 * position is set, and the work finishes in a single call. Cancel and Restart do nothing here, so
 * the status stays Finished once ProcessItem has run.
 */
namespace Infragistics.Reports.Engine
{
    using Infragistics.Reports.Instance;
    using System.Windows;

    /// <summary>
    /// A class that processes <see cref="Infragistics.Reports.PageBreak"/>.
    /// </summary>
    internal class PageBreakProcessor : IReportItemProcessor
    {
        #region Constructors
        internal PageBreakProcessor(Infragistics.Reports.PageBreak item, IControlProcessorHost host)
        {
            // Both arguments are checked for null, though only the definition is kept and the host
            // is not stored.
            DataContract.NotNull(item, "item");
            DataContract.NotNull(host, "host");

            this.Definition = item;
        }
        #endregion // Constructors

        #region Properties

        public ProcessingStatus ProcessingStatus
        {
            get;
            private set;
        }

        public Infragistics.Reports.ReportItem ReportItemDefinition
        {
            get
            {
                return this.Definition;
            }
        }

        #endregion // Properties

        #region Methods

        #region Static


        public Infragistics.Reports.Instance.ReportItem ProcessItem(Rectangle boundaries)
        {
            DataContract.NotNull(boundaries, "boundaries");

           // The status is set to Finished before the instance is built, so it reads Finished even
           // if construction throws.
           this.ProcessingStatus = ProcessingStatus.Finished;
            var processedItem = new Infragistics.Reports.Instance.PageBreak(this.Definition);
            processedItem.PositionYInPx = boundaries.Top;
            processedItem.Visible = true;
            return processedItem;
        }

        public void Cancel()
        {
        }

        public void Restart()
        {
        }

        /// <summary>
        /// Registered for the page break definition type. The item is cast directly, so any other
        /// type throws InvalidCastException.
        /// </summary>
        [ControlProcessorFactoryAttribute(typeof(Infragistics.Reports.PageBreak))]
        internal static IReportItemProcessor PageBreakProcessorFactory(Infragistics.Reports.ReportItem item, IControlProcessorHost host)
        {
            return new PageBreakProcessor((Infragistics.Reports.PageBreak)item, host);
        }

        #endregion // Static
        #endregion // Methods

        #region Fields
        #endregion // Fields

        #region Private - Properties and methods

        private Infragistics.Reports.PageBreak Definition
        {
            get;
            set;
        }

        #endregion // Private - Properties and methods
    }
}
