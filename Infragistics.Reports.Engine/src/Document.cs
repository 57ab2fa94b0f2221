/*
 * Abstract base for an export target that renders report elements one at a time. Initialize must
 * run first to supply the renderer factory, embedded fonts and event notifier. BeginRender and
 * EndRender then ask the factory for each element's renderer and let it draw into this document.
 * When a successful BeginRender asks for it, the output goes to the derived class's
 * AddToRenderedItems and then to PlaceRenderedElement. Any exception in either render call is
 * rethrown as an InternalEngineException carrying an ExporterEngineError.
 */
namespace Infragistics.Reports.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using Infragistics.Reports.Controls;
    using Infragistics.Reports.Instance;
    using Infragistics.Reports.Logging;

    internal abstract class Document : IDocument
    {
        private IDictionary<string, string> _exportPreferences = new Dictionary<string, string>();

        #region IDocument Members

        public IDictionary<string, string> ExportPreferences
        {
            get
            {
                return this._exportPreferences;
            }
            set
            {
                // Null is replaced with an empty dictionary, so the getter never returns null.
                this._exportPreferences = value ?? new Dictionary<string, string>(0);
            }
        }

        public abstract void Export(Stream targetStream);


        #endregion

        internal ILogger Log { get; set; }
        internal IReportItemRendererFactory ItemFactory { get; set; }

        internal IEnumerable<EmbeddedFont> EmbeddedFonts 
        {
            get; 
            private set;
        }

        #region IRenderableElementRenderer Members

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", 
            Justification = "Export must be able to continue despite individual render failures")]
        public virtual RenderResult BeginRender(IRenderableElement element)
        {
            try
            {
                // ItemFactory is set in Initialize; a call made before that throws, and the error
                // is wrapped like any other.
                IReportItemRenderer renderer = this.ItemFactory.GetRenderer(element);
                // A missing renderer gives RenderFailed instead of an exception.
                RenderResult result = renderer == null ? RenderResult.RenderFailed
                    : renderer.BeginRender(this, element);

                if (result.IsSuccessful && result.AddToRendered)
                {
                    // Elements that are not a ReportItem reach the two hooks as null.
                    ReportItem reportItem = element as ReportItem;
                    this.AddToRenderedItems(reportItem, result.ObjectToAdd);
                    this.PlaceRenderedElement(reportItem, result.ObjectToAdd);
                }

                return result;
            }
            catch (Exception ex)
            {
                throw GetExporterError(ex);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Export must be able to continue despite individual render failures")]
        public virtual RenderResult EndRender(IRenderableElement element)
        {
            try
            {
                // EndRender only delegates; nothing is recorded or placed here.
                IReportItemRenderer renderer = this.ItemFactory.GetRenderer(element);
                RenderResult result = renderer == null ? RenderResult.RenderFailed
                    : renderer.EndRender(this, element);

                return result;
            }
            catch (Exception ex)
            {
                throw GetExporterError(ex);
            }
        }

        /// <summary>
        /// Only the factory, fonts and notifier are stored here; the bitmap service, platform and
        /// report are left to overriding classes.
        /// </summary>
        public virtual void Initialize(
            IBitmapRenderingService bitmapRenderingService,
            string platform,
            IReportItemRendererFactory itemRendererFactory, 
            Report report, 
            IEnumerable<EmbeddedFont> embeddedFonts,
            IReportExporterEventsNotifier exporterEventsNotifier)
        {
            this.ItemFactory = itemRendererFactory;
            this.EmbeddedFonts = embeddedFonts;
            this.ExporterEventsNotifier = exporterEventsNotifier;
        }

        protected IReportExporterEventsNotifier ExporterEventsNotifier { get; set; }

        private static InternalEngineException GetExporterError(Exception ex)
        {
            // Keeps the original exception both as the inner exception and as an
            // ExporterEngineError entry.
            InternalEngineException engineException = new InternalEngineException(SR.ExporterErrorMsg, ex);
            engineException.AddError(new ExporterEngineError(ex));

            return engineException;
        }

        #endregion

        internal abstract void PlaceRenderedElement(ReportItem item, object element);
        internal abstract void AddToRenderedItems(ReportItem item, object rendered);
    }
}
