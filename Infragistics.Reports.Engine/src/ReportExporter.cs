/*
 * Exports a processed report to a stream in a requested rendering format, and also resolves report
 * URIs to streams. ReportExporter uppercases the format and builds a MEF renderer factory whose
 * container fills PlatformsDocuments. It takes the first document whose Platform metadata contains
 * the format, initializes it, and composes a report item visitor for it. ExportInternal then
 * visits the report, writes the document to the stream and reports the result, on the caller's
 * thread or on a new thread when a callback is given. Cancellation goes through one provider,
 * guarded by _lock, that both the visitor and the export flow read. LocalDefaultReportUriResolver
 * tries resource, content, site of origin and disk path in turn, and falls back to an asynchronous
 * download whose completion handler and 30-second timer coordinate through _timeoutLock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.IO;
using Infragistics.Reports.Instance;

namespace Infragistics.Reports.Engine
{
    #region Summary

    /// <summary>
    /// Helper class that does all the work related to the exporting process
    /// </summary>
    internal sealed class ReportExporter : IReportExporter, IReportExporterEventsNotifier, ICancelationProvider
    {
        #region Consts & Statics

        // Synchronization object. Do not remove.
        private readonly object _lock = new object();

        #endregion Consts & Statics

        #region Public Methods

        #region Constructor

        /// <summary>
        /// Creates a new <see cref="ReportExporter"/>.
        /// </summary>
        /// <param name="reportProcessor"><see cref="IReportProcessor"/> for a particular <paramref name="reportProcessor"/>.</param>
        internal ReportExporter(IReportProcessor reportProcessor, IDictionary<string, string> exportPreferences = null, ICancelationProvider cancelationProvider = null)
        {
            // May be null; it is stored as given and later assigned to document.ExportPreferences
            // in ExportHelper.
            _exportPreferences = exportPreferences;
            _reportProcessor = reportProcessor;
            _log = Logging.LogManager.GetLogger("Engine", "Export");

            // Without a provider a local one is created, so _cancelationProvider is never null and
            // Canceled can always forward to it.
            if (cancelationProvider == null)
            {
                cancelationProvider = new LocalCancelationProvider();
            }
            _cancelationProvider = cancelationProvider;
        }

        /// <summary>
        /// Notifies the active export processes that they need to be canceled.
        /// </summary>
        public bool Canceled
        {
            get
            {
                // ExportHelper passes this exporter as the cancelation provider, so reads in
                // ExportInternal and in the visitor end up here.
                lock (Lock)
                {
                    return _cancelationProvider.Canceled;
                }
            }
            set
            {
                lock (Lock)
                {
                    // Setting true, as CancelExport does, reaches the visitor because
                    // ExportInternal gives it this same exporter as its CancelationProvider.
                    _cancelationProvider.Canceled = value;
                }
            }
        }

        #endregion Constructor

        #endregion Public Methods

        #region Internal Methods

        internal object Lock
        {
            // The same object the Canceled accessors lock, so other code in the assembly can hold
            // it across steps that must not interleave with a cancel.
            get { return _lock; }
        }

        /// <summary>
        /// INTERNAL! DO NOT USE! No documentation shall be provided.
        /// </summary>
        /// <param name="reportProcessor">INTERNAL! DO NOT USE! No documentation shall be provided.</param>
        /// <param name="availableRenderers">INTERNAL! DO NOT USE! No documentation shall be provided.</param>
        /// <param name="exportPreferences">INTERNAL! DO NOT USE! No documentation shall be provided.</param>
        /// <param name="cancelationProvider">INTERNAL! DO NOT USE! No documentation shall be provided.</param>
        internal ReportExporter(IReportProcessor reportProcessor, IEnumerable<System.Reflection.Assembly> availableRenderers, IDictionary<string, string> exportPreferences = null, ICancelationProvider cancelationProvider = null) :
            this(reportProcessor, exportPreferences, cancelationProvider)
        {
            // Handed to MefReportItemRendererFactory in ExportHelper; when built through the other
            // constructor this stays null and the factory receives null.
            _availableRenderers = availableRenderers;
        }

        #region Documents Implementations

        /// <summary>
        /// Filled by SatisfyImports from the renderer factory's container at the start of each
        /// export. Each entry is lazy, so a document is created only when its Value is read.
        /// </summary>
        [System.ComponentModel.Composition.ImportMany(AllowRecomposition = true, RequiredCreationPolicy = System.ComponentModel.Composition.CreationPolicy.Shared)]
        internal Lazy<IDocument, IRenderingSurfaceMetadata>[] PlatformsDocuments { get; set; }

        #endregion Documents Implementations

        #endregion Internal Methods

        #region IReportExporter Members

        /// <see cref="IReportExporter"/>
        public IReportExporter Export(
            Controls.IBitmapRenderingService bitmapRenderingService,
            Stream targetStream,
            string renderingFormat,
            ExportCallback callback,
            IEnumerable<EmbeddedFont> embeddedFonts,
            int totalPages)
        {
            // Rejects a null callback before logging, since the failure path below reads
            // callback.CompletedCallback.
            DataContract.NotNull(callback, "callback");

            _log.Info(LogSR.ReportVisitorBase_ExportInitiated);

            try
            {
                // The invariant uppercase turns "pdf" or "Pdf" into "PDF" regardless of thread
                // culture; that is the text compared with Contains against each document's
                // Platform metadata. A null format throws here inside the try and is wrapped
                // below. With a callback, ExportHelper returns once the worker thread starts, so
                // this catch only sees setup failures.
                ExportHelper(
                    bitmapRenderingService,
                    targetStream,
                    renderingFormat.ToUpper(CultureInfo.InvariantCulture),
                    callback,
                    embeddedFonts,
                    totalPages);
            }
            catch (EngineException)
            {
                // Do not swallow our own exceptions.
                throw;
            }
            catch (Exception ex)
            {
                // Any foreign exception becomes an unrecoverable EngineException with the original
                // as inner exception. When the caller supplied AsyncError it is delivered there
                // and the method returns normally; otherwise it is thrown.
                EngineException ee = new EngineException(SR.ExporterErrorMsg, ex);
                ee.AddError(new ExporterEngineError(ex, ErrorSeverity.Unrecoverable));

                _log.Error(LogSR.ReportVisitorBase_ExportAborted, ex);

                if (callback.CompletedCallback.AsyncError != null)
                {
                    callback.CompletedCallback.AsyncError(ee);
                }
                else
                {
                    throw ee;
                }
            }

            // Returns the exporter itself so the caller can later hand it to CancelExport.
            return this;
        }

        /// <see cref="IReportExporter"/>
        public void Export(Controls.IBitmapRenderingService bitmapRenderingService, Stream targetStream, string renderingFormat, IEnumerable<EmbeddedFont> embeddedFonts, int totalPages)
        {
            // Without a callback the whole export runs on the calling thread, and the stream has
            // been written when this returns unless the export was canceled. Errors from
            // ExportInternal arrive as EngineException through ExceptionHandler and pass the first
            // catch unchanged.
            _log.Info(LogSR.ReportVisitorBase_ExportInitiated);

            try
            {
                ExportHelper(
                    bitmapRenderingService,
                    targetStream,
                    renderingFormat.ToUpper(CultureInfo.InvariantCulture),
                    callback: null,
                    embeddedFonts: embeddedFonts,
                    totalPages: totalPages);
            }
            catch (EngineException)
            {
                // Do not swallow our own exceptions.
                throw;
            }
            catch (Exception ex)
            {
                EngineException ee = new EngineException(SR.ExporterErrorMsg, ex);
                ee.AddError(new ExporterEngineError(ex, ErrorSeverity.Unrecoverable));

                _log.Error(LogSR.ReportVisitorBase_ExportAborted, ex);

                throw ee;
            }
        }

        /// <see cref="IReportExporter"/>
        public void CancelExport(IReportExporter exporter)
        {
            // Only this instance's flag is set; the exporter argument is not read.
            Canceled = true;
        }

        #region IReportExporterEventsNotifier Members

        /// <see cref="IReportExporterEventsNotifier"/>
        public void NotifyExportProgress(int elementsProcessed, int totalElements, bool isSaving)
        {
            // A total of 0 means reuse the last known total. For example (5, 40) stores 40, and a
            // later (6, 0) is forwarded as 6 of 40; ExportInternal's saving notification also
            // relies on this stored value.
            if (totalElements == 0)
                totalElements = _totalElements;
            else
                _totalElements = totalElements;

            // _notifier is set only on the asynchronous path, from callback.Notifier, so
            // synchronous exports forward no progress.
            if (_notifier != null)
                _notifier.NotifyExportProgress(elementsProcessed, totalElements, isSaving);
        }

        public void NotifyExportWarning(Exception warning)
        {
            // Warnings are dropped when no notifier was captured.
            if (_notifier != null)
                _notifier.NotifyExportWarning(warning);
        }

        #endregion IReportExporterEventsNotifier Members

        #endregion IReportExporter Members

        #region Private Methods

        #region Static

        /// <summary>
        /// Exception handling for the reports export method
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="ex"></param>
        private static void ExceptionHandler(IAsyncReportProcessorAction<Stream> callback, Exception ex)
        {
            // Wraps the failure as unrecoverable and routes it to AsyncError when available. With
            // a null callback, as on the synchronous path, it always throws, and Export rethrows
            // that EngineException as is.
            EngineException ee = new EngineException(SR.ExporterErrorMsg, ex);
            ee.AddError(new ExporterEngineError(ex, ErrorSeverity.Unrecoverable));

            if (callback != null && callback.AsyncError != null)
            {
                callback.AsyncError(ee);
            }
            else
            {
                throw ee;
            }
        }

        #endregion Static

        #region Internal Export Flow

        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Needed so that we can encapsulate in a catchable exception type in order to avoid crashes" )]
        private void ExportInternal
        (
            Instance.IReportItemVisitor reportItemVisitor,
            IDocument document,
            Stream targetStream,
            ExportCallback callback,
            IReportItemRendererFactory factory,
            ICancelationProvider cancelationProvider
        )
        {
            Logging.ILogger log = Logging.LogManager.GetLogger("Engine", "Export");

            try
            {
                // Null unless an asynchronous export on this instance captured the caller's
                // culture; then the worker thread adopts it before anything is rendered.
                if (_currentUiCulture != null)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = _currentUiCulture;
                }

                // Must be assigned before VisitEnter so the visitor can poll cancellation while it
                // walks the report items.
                reportItemVisitor.CancelationProvider = cancelationProvider;

                // The visitor need to do the initial work such as creating the document etc before
                // starting the visit process
                reportItemVisitor.VisitEnter();

                // Read once after the visit; a cancel raised during the visit skips both the
                // saving notification and the write to the stream.
                bool canceled = cancelationProvider.Canceled;

                // The visit was not canceled thus put the 'saving' notification out
                if (!canceled)
                {
                    // Sends processed equal to total with isSaving true, for example 40 of 40, to
                    // signal that visiting has ended and the document is being written.
                    NotifyExportProgress(_totalElements, _totalElements, true);
                }

                // We can only save if we are not canceled
                if (!canceled)
                {
                    try
                    {
                        // The visit is done so we need to gather all the output to the stream
                        document.Export(targetStream);
                    }
                    catch (Exception)
                    {
                        // The flag is rechecked after a failed write. If a cancel arrived
                        // meanwhile, the exception is treated as caused by it and only logged; the
                        // return skips the completed callback, and the finally block still
                        // disposes the factory.
                        canceled = cancelationProvider.Canceled;

                        if (!canceled)
                        {
                            throw;
                        }
                        else
                        {
                            log.Info(LogSR.ReportVisitorBase_ExportCanceled);
                            return;
                        }
                    }

                    // Result receives targetStream itself, and only when the write finished
                    // without cancellation.
                    if (callback != null && callback.CompletedCallback != null)
                    {
                        callback.CompletedCallback.Result(targetStream);
                    }

                    log.Info(LogSR.ReportVisitorBase_ExportFinished);
                }
                else
                {
                    log.Info(LogSR.ReportVisitorBase_ExportCanceled);
                }
            }
            catch (Exception ex)
            {
                // Also receives the rethrow from the inner catch. A canceled export only logs the
                // error; otherwise ExceptionHandler delivers it to AsyncError or throws, and on
                // the synchronous path that throw reaches Export.
                log.Error(LogSR.ReportVisitorBase_ExportAborted, ex);

                if (!cancelationProvider.Canceled)
                {
                    ExceptionHandler(callback != null ? callback.CompletedCallback : null, ex);
                }
            }
            finally
            {
                // Runs on every path, including on the worker thread, which is why ExportHelper
                // leaves the factory alone when a callback is given.
                IDisposable disposableFactory = factory as IDisposable;
                if (disposableFactory != null)
                    disposableFactory.Dispose();
            }
        }

        private void ExportHelper(
            Controls.IBitmapRenderingService bitmapRenderingService,
            Stream targetStream,
            string renderingFormat,
            ExportCallback callback,
            IEnumerable<EmbeddedFont> embeddedFonts,
            int totalPages)
        {
            // Declared outside the try so the finally block can dispose it once it has been
            // constructed.
            MefReportItemRendererFactory factory = null;
            try
            {
                factory = new MefReportItemRendererFactory(renderingFormat, _availableRenderers);
                // Must run before PlatformsDocuments is read, because it is this call that fills
                // the property from the factory's container.
                this.SatisfyImports(factory);

                // With no documents composed the export returns without writing to the stream or
                // invoking any callback.
                if (PlatformsDocuments.Any() == false)
                {
                    return;
                }

                // First throws InvalidOperationException when no document's Platform contains the
                // format; Export wraps that like any other failure.
                Lazy<IDocument, IRenderingSurfaceMetadata> lazyDocument =
                    PlatformsDocuments.First(d => d.Metadata.Platform.Contains(renderingFormat));
                IDocument document = lazyDocument.Value;
                document.ExportPreferences = _exportPreferences;

                // Passing this as the events notifier routes the document's progress and warnings
                // through NotifyExportProgress and NotifyExportWarning.
                document.Initialize(bitmapRenderingService, renderingFormat, factory, _reportProcessor.ReportDefinition, embeddedFonts, this);

                Instance.IReportItemVisitor reportItemVisitor = this.GetReportItemVisitor(lazyDocument.Metadata, document, this);

                // Only visitors implementing the total-pages interface receive totalPages; other
                // visitors never see it.
                Instance.IReportItemVisitorWithTotalPages reportItemVisitorWithTotalPages = reportItemVisitor as Instance.IReportItemVisitorWithTotalPages;
                if (reportItemVisitorWithTotalPages != null)
                {
                    reportItemVisitorWithTotalPages.TotalPages = totalPages;
                }

                // Send the current UI culture (for the creating thread) to the worker thread, otherwise the engine will not pick the right language
                if (callback == null)
                {
                    // Runs on the calling thread with a null callback, so failures are thrown back
                    // into Export.
                    this.ExportInternal(reportItemVisitor, document, targetStream, null, factory, this);
                }
                else
                {
                    // Both fields are assigned before Start, so the worker sees the caller's
                    // culture and progress reaches callback.Notifier from the first notification.
                    _currentUiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                    _notifier = callback.Notifier;

                    // A new thread, foreground by default, runs the export; ExportHelper returns
                    // right after Start, and results and errors go through the callback.
                    Thread thread = new Thread(() =>
                    {
                        this.ExportInternal(reportItemVisitor, document, targetStream, callback, factory, this);
                    });
                    thread.Start();
                }
            }
            finally
            {
                // The worker thread disposes the factory when exporting asynchronously
                if (callback == null && factory != null)
                {
                    factory.Dispose();
                }
            }
        }

        private void SatisfyImports(IReportItemRendererFactory factory)
        {
            DataContract.NotNull(factory, "factory");
            // Assumes the factory is a MefReportItemRendererFactory; any other implementation
            // fails the cast. SatisfyImportsOnce fills PlatformsDocuments from that factory's
            // container.
            System.ComponentModel.Composition.AttributedModelServices.SatisfyImportsOnce(((MefReportItemRendererFactory)factory).Container, this);
        }

        private Instance.IReportItemVisitor GetReportItemVisitor(IRenderingSurfaceMetadata metadata, IDocument document, IReportExporterEventsNotifier exporterEventsNotifier)
        {
            // The catalog holds only the visitor type named by the metadata, so besides the three
            // exported values that type is the only part this container can build.
            using (var catalog = new System.ComponentModel.Composition.Hosting.TypeCatalog(metadata.ReportVisitor))
            using (var container = new System.ComponentModel.Composition.Hosting.CompositionContainer(catalog))
            {
                // These values satisfy the visitor's imports, registered under the contracts
                // IReportProcessor, IDocument and IReportExporterEventsNotifier.
                System.ComponentModel.Composition.AttributedModelServices.ComposeExportedValue(container, _reportProcessor);
                System.ComponentModel.Composition.AttributedModelServices.ComposeExportedValue(container, document);
                System.ComponentModel.Composition.AttributedModelServices.ComposeExportedValue<IReportExporterEventsNotifier>(container, exporterEventsNotifier);

                var export = container.GetExport<Instance.IReportItemVisitor>();

                // Value is read inside the using blocks, so the visitor is created while its
                // container still exists.
                return export == null ? null : export.Value;
            }
        }

        #endregion Internal Export Flow

        #region Private Members

        private readonly IEnumerable<System.Reflection.Assembly> _availableRenderers;
        private IDictionary<string, string> _exportPreferences;
        private readonly ICancelationProvider _cancelationProvider;
        private readonly IReportProcessor _reportProcessor;
        private readonly Logging.ILogger _log;
        /// <summary>
        /// Set only when an asynchronous export starts; never cleared.
        /// </summary>
        private IReportExporterEventsNotifier _notifier;
        private CultureInfo _currentUiCulture;
        /// <summary>
        /// Last nonzero total reported, reused whenever a caller passes 0.
        /// </summary>
        private int _totalElements;

        #endregion Private Members

        #endregion Private Methods
    }

    /// <summary>
    /// Contains data for the report download completion.
    /// </summary>
    internal class ReportDownloadCompletedEventArgs : EventArgs
    {
        #region Public Methods

        public ReportDownloadCompletedEventArgs(Report report, Exception error)
        {
            // Both values are stored as given; nothing here checks them for null.
            Report = report;
            Error = error;
        }

        #endregion Public Methods

        #region Public Properties

        public Report Report
        {
            get;
            private set;
        }

        public Exception Error
        {
            get;
            private set;
        }

        #endregion Public Properties
    }

    #endregion Summary

    /// <summary>
    /// A componenent for resolving report uris by a given base path.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    internal class LocalDefaultReportUriResolver : IReportUriResolver, IDisposable
    {
        #region Consts & Statics

        /// <summary>
        /// One static lock per lookup source, shared by all resolver instances. Two resolvers never
        /// query the same source at once, while different sources can run in parallel.
        /// </summary>
        private static readonly object ApplicationContentLock = new object();
        private static readonly object ApplicationResourceLock = new object();
        private static readonly object ApplicationRemoteLock = new object();
        /// <summary>
        /// Gives 30 × 1000 = 30000 ms both for WebDownload's constructor and for the download
        /// timer's due time.
        /// </summary>
        private const int DownloadTimeoutInSeconds = 30;

        #endregion Consts & Statics

        #region Readonly & Const Fields

        /// <summary>
        /// Serializes the download completion handler and the timer callback, which may run on
        /// different threads.
        /// </summary>
        private readonly object _timeoutLock = new object();

        #endregion Readonly & Const Fields

        #region Fields

        private Uri _reportUri;
        private WebClient _webClient;
        /// <summary>
        /// Set by whichever source delivered the report; Resolve stops trying further sources once
        /// it is true, and the timer callback checks it.
        /// </summary>
        private bool _downloaded;
        private bool _timeoutOccurred;
        private bool _disposed;
        private Timer _reportDownloadTimer;
        /// <summary>
        /// Receives UriResolverData on success, or null when the server download fails or times
        /// out.
        /// </summary>
        private Action<UriResolverData> _result;

        #endregion Fields

        #region Public Methods

        /// <see cref="IReportUriResolver.Resolve"/>
        public void Resolve(Uri reportUri, Action<UriResolverData> result)
        {
            DataContract.NotNull(reportUri, "reportUri");
            DataContract.NotNull(result, "result");

            // Kept in fields because each lookup step reads them; a second Resolve on the same
            // instance overwrites them.
            _reportUri = reportUri;
            _result = result;

            // Sources are tried in order: resource, content, site of origin, disk, then server.
            // The local steps call _result before Resolve returns; the server step may call it
            // later from another thread.
            GetReportFromResource();

            if (_downloaded)
                return;

            GetReportFromContent();

            if (_downloaded)
                return;

            GetReportFromSiteOfOrigin();

            if (_downloaded)
                return;

            GetReportFromDiskPath();

            if (_downloaded)
                return;

            // Created only after every local source has failed.
            _webClient = new WebDownload(DownloadTimeoutInSeconds * 1000);

            GetReportFromServerAsync();
        }

        #endregion Public Methods

        #region Private Methods

        #region GetReportFromLocation
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Need to catch all possible errors.")]
        private void GetReportFromResource()
        {
            try
            {
                Stream objStream;
                lock (ApplicationResourceLock)
                {
                    objStream = DefultReportUriResolverHelper.GetReportFromResource(_reportUri);
                }
                // The stream is disposed as soon as _result returns, so the callback has to read
                // it right away. Any exception, including one thrown by _result, is swallowed with
                // _downloaded still false, and Resolve moves on to the next source.
                if (objStream != null)
                {
                    using (objStream)
                    {
                        // Supplies the assembly found for the URI along with the stream.
                        _result.Invoke(new UriResolverData(objStream, DefultReportUriResolverHelper.LoadAssemblyFromUri(_reportUri)));
                        _downloaded = true;
                    }
                }
            }
            catch { /* Do nothing */ }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Need to catch all possible errors.")]
        private void GetReportFromContent()
        {
            try
            {
                Stream objStream;
                lock (ApplicationContentLock)
                {
                    objStream = DefultReportUriResolverHelper.GetReportFromContent(_reportUri);
                }
                if (objStream != null)
                {
                    using (objStream)
                    {
                        // Same pattern as the resource lookup; the stream is disposed right after
                        // the callback.
                        _result.Invoke(new UriResolverData(objStream, DefultReportUriResolverHelper.LoadAssemblyFromUri(_reportUri)));
                        _downloaded = true;
                    }
                }
            }
            catch { /* Do nothing */ }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Need to catch all possible errors.")]
        private void GetReportFromSiteOfOrigin()
        {
            try
            {
                Stream objStream;
                lock (ApplicationRemoteLock)
                {
                    objStream = DefultReportUriResolverHelper.GetReportFromSiteOfOrigin(_reportUri);
                }
                if (objStream != null)
                {
                    using (objStream)
                    {
                        // Same pattern again, under its own static lock.
                        _result.Invoke(new UriResolverData(objStream, DefultReportUriResolverHelper.LoadAssemblyFromUri(_reportUri)));
                        _downloaded = true;
                    }
                }
            }
            catch { /* Do nothing */ }
        }
        #endregion GetReportFromLocation

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Stream will be disposed by a StreamReader when the report gets loaded. Cannot dispose it here.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Need to catch all possible errors.")]
        private void GetReportFromDiskPath()
        {
            try
            {
                // Unlike the lookups above, this stream is not disposed here and no assembly is
                // passed. A missing file, or a relative URI whose LocalPath throws, lands in the
                // catch.
                FileStream fileStream = new FileStream(_reportUri.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read);

                // Set before the callback; if _result throws, the catch resets it to false so
                // Resolve falls through to the server download.
                _downloaded = true;
                _result.Invoke(new UriResolverData(fileStream, null));
            }
            catch { _downloaded = false; }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Need to catch all exceptions.")]
        private void GetReportFromServerAsync()
        {
            try
            {
                // Reset so the outcome of an earlier timeout cannot discard this download.
                _timeoutOccurred = false;
                // The period of Timeout.Infinite (-1) makes the timer fire once, after 30 × 1000 = 30000 ms.
                _reportDownloadTimer = new Timer(TimeoutOccurred, null, DownloadTimeoutInSeconds * 1000, Timeout.Infinite);

                _webClient.DownloadStringCompleted += ClientDownloadStringCompleted;
                _webClient.DownloadStringAsync(new Uri(_reportUri.ToString().TrimStart(new []{'/'}), UriKind.RelativeOrAbsolute));
            }
            catch { if (_reportDownloadTimer != null) _reportDownloadTimer.Change(Timeout.Infinite, Timeout.Infinite); _downloaded = false; _result.Invoke(null); }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Stream will be disposed by a StreamReader when the report gets loaded. Cannot dispose it here.")]
        private void ClientDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            lock (_timeoutLock)
            {
                try
                {
                    // The timer is stopped first so it cannot report a timeout for a download that
                    // has completed. ObjectDisposedException is ignored because Dispose may
                    // already have released the timer.
                    _reportDownloadTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                catch (ObjectDisposedException) { }
                
                //// This check must be done after the reportDownloadTimer is been changed.

                if (_timeoutOccurred)
                {
                    // A result arriving after the timeout is dropped; the timeout path sets this
                    // flag in the same delegate that calls _result with null.
                    _downloaded = false;
                    return;
                }

                if (e.Error == null)
                {
                    // The downloaded text is turned back into UTF-8 bytes to give the consumer a
                    // stream. The stream is disposed once _result returns.
                    byte[] byteResult = Encoding.GetEncoding("UTF-8").GetBytes(e.Result);
                    using (MemoryStream stream = new MemoryStream(byteResult))
                    {
                        _downloaded = true;
                        _result.Invoke(new UriResolverData(stream, null));
                    }
                }
                else
                {
                    // Any download error is reported to the caller as null.
                    _downloaded = false;
                    _result(null);
                }
            }
        }

        private void TimeoutOccurred(object state)
        {
            lock (_timeoutLock)
            {
                // The report was already delivered, so the timer is only stopped.
                if (_downloaded)
                {
                    _reportDownloadTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    return;
                }

                // Setting the flag, canceling the request and passing null to _result all run
                // through UiThreadHelper.DoInUiThread; the second delegate receives any exception
                // and returns it unchanged.
                UiThreadHelper.DoInUiThread(delegate()
                {
                    _timeoutOccurred = true;
                    _webClient.CancelAsync();

                    _result(null);
                }, (ex) => { return ex; });
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes a <see cref="LocalDefaultReportUriResolver"/> instance.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) releases the timer and the web client; SuppressFinalize follows the
            // usual dispose pattern.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members

        private void DisposeWebClient(bool disposing)
        {
            if (disposing && _webClient != null)
            {
                // _webClient is null when a local source delivered the report, because Resolve
                // creates it only before the server download.
                _webClient.Dispose();
            }
        }

        private void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls no-ops.
            if (_disposed)
                return;

            if (disposing)
            {
                // The timer exists only after GetReportFromServerAsync has run, so it is null when
                // a local source succeeded.
                if (_reportDownloadTimer != null)
                {
                    _reportDownloadTimer.Dispose();
                }
            }

            // With disposing false neither the timer nor the web client is touched.
            DisposeWebClient(disposing);

            _disposed = true;
        }

        #endregion Private Methods
    }
}
