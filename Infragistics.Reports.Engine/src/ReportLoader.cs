using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Infragistics.Models.Data;
using Infragistics.Models.Data.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Infragistics.Reports.Engine
{
    /// <summary>
    /// Represents report loader exception.
    /// </summary>
    [Serializable]
    public class ReportLoaderException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportLoaderException"/> class
        /// with default values.
        /// </summary>
        public ReportLoaderException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportLoaderException"/> class
        /// with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ReportLoaderException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportLoaderException"/> class
        /// with a specified error message and a reference to the inner exception
        /// that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="exception">The exception that is the cause of the current exception.</param>
        public ReportLoaderException(string message, Exception exception)
            : base(message, exception)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportLoaderException"/> class
        /// with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">An object containing the contextual information about the source or destination.</param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="info"/> parameter is null.
        /// </exception>
        protected ReportLoaderException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}

namespace Infragistics.Reports.Engine
{
    /// <summary>
    /// Represents report assembly not found exception.
    /// </summary>
    [Serializable]
    public class ReportAssemblyNotFoundException : InternalEngineException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportAssemblyNotFoundException"/> class
        /// with default values.
        /// </summary>
        public ReportAssemblyNotFoundException() : base() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportAssemblyNotFoundException"/> class
        /// with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ReportAssemblyNotFoundException(string message) : base(message) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportAssemblyNotFoundException"/> class
        /// with a specified error message and a reference to the inner exception
        /// that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="exception">The exception that is the cause of the current exception.</param>
        public ReportAssemblyNotFoundException(string message, Exception exception) : base(message, exception) { }
      
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportAssemblyNotFoundException"/> class
        /// with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">An object containing the contextual information about the source or destination.</param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="info"/> parameter is null.
        /// </exception>
        protected ReportAssemblyNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
    }
}

namespace Infragistics.Reports.Engine
{
    /// <summary>
    /// Loads a report definition either from a stream held by the loader or from a URI tried
    /// against each registered resolver in turn, ending with the default resolver.
    /// </summary>
    internal class ReportLoader : IReportLoader, IDisposable
    {
        #region Members

        private readonly Uri _reportUri;
        private readonly Stream _reportStream;
        private readonly IRuntimeServices _runtimeServices;
        private readonly IReportUriResolver _defaultUriResolver;
        private Assembly _reportAssembly;
        private bool _disposed;


        private bool _downloaded;
        private int _providersExecuted;
        private IReportUriResolver _reportUriResolver;
        private IEnumerable<Lazy<IReportUriResolver, IDictionary<string, object>>> _providers;
        #endregion Members

        #region Events

        public event EventHandler<ReportDownloadCompletedEventArgs> DownloadCompleted;

        #endregion Events

        #region Constructors

        /// <summary>
        /// The buffer is wrapped in a MemoryStream that Dispose later releases.
        /// </summary>
        public ReportLoader(byte[] reportBuffer)
        {
            DataContract.NotNull(reportBuffer, "reportBuffer");

            this._reportStream = new MemoryStream(reportBuffer);
        }

        public ReportLoader(Stream reportStream)
        {
            DataContract.NotNull(reportStream, "reportStream");

            // The caller's stream is owned from here on: Dispose, or a version error while
            // reading, disposes it.
            this._reportStream = reportStream;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Already being disposed in this class Dispose().")]
        public ReportLoader(Uri reportUri)
        {
            DataContract.NotNull(reportUri, "reportUri");

            // Only these two URI constructors unescape the address; the constructors taking
            // runtime services use the URI as given.
            this._reportUri = UnescapeReportUri(reportUri);
            this._defaultUriResolver = new LocalDefaultReportUriResolver();
			this._runtimeServices = new RuntimeServiceManager();
        }

        public ReportLoader(Uri reportUri, IReportUriResolver defaultUriResolver)
        {
            DataContract.NotNull(reportUri, "reportUri");
            DataContract.NotNull(defaultUriResolver, "defaultUriResolver");

            this._reportUri = UnescapeReportUri(reportUri);
            this._defaultUriResolver = defaultUriResolver;
            this._runtimeServices = new RuntimeServiceManager();
        }

        public ReportLoader(Uri reportUri, IReportUriResolver defaultUriResolver, IRuntimeServices runtimeServices)
        {
            DataContract.NotNull(reportUri, "reportUri");
            DataContract.NotNull(defaultUriResolver, "defaultUriResolver");
            DataContract.NotNull(runtimeServices, "runtimeServices");

            this._reportUri = reportUri;
            this._defaultUriResolver = defaultUriResolver;
            this._runtimeServices = runtimeServices;
        }

        private int? _customTimeoutInSeconds;

        public ReportLoader(Uri reportUri, IReportUriResolver defaultUriResolver, IRuntimeServices runtimeServices, int customTimeoutInSeconds)
        {
            DataContract.NotNull(reportUri, "reportUri");
            DataContract.NotNull(defaultUriResolver, "defaultUriResolver");
            DataContract.NotNull(runtimeServices, "runtimeServices");

            this._reportUri = reportUri;
            this._defaultUriResolver = defaultUriResolver;
            this._runtimeServices = runtimeServices;
            this._customTimeoutInSeconds = customTimeoutInSeconds;
        }

        private static int ReportLoaderSyncTimeout
        {
            get
            {
                // The value is in minutes; without configuration the synchronous load waits 1
                // minute per resolver.
                var result = 1;

                var config = ReportsConfigurationSection.Instance;

                if (config != null)
                {
                    var configReportServer = config.ReportServer;

                    if (configReportServer != null)
                    {
                        result = configReportServer.ReportLoaderSyncTimeout;
                    }
                }

                return result;
            }
        }
        #endregion Constructors

        #region Methods
        #region Public

        /// <summary>
        /// Releases all resources used by this <see cref="ReportLoader"/>.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion Public
        #region Private

        private static Uri UnescapeReportUri(Uri reportUri)
        {
            // The unescaped text keeps the original absolute or relative kind, so a relative
            // report path does not become invalid here.
            string unescaped = Uri.UnescapeDataString(reportUri.OriginalString);
            return new Uri(unescaped, reportUri.IsAbsoluteUri ? UriKind.Absolute : UriKind.Relative);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Need to catch everything.")]
        private Infragistics.Reports.Report GetReportFromStream(Stream reportStream)
        {
            try
            {
                // Let's make sure we are at the beginning of the stream.
                reportStream.Seek(0, System.IO.SeekOrigin.Begin);

                // Before migrating the report we need to get the version, so using
                // an XmlReader to get it from the header
                XmlReader xmlReader = XmlReader.Create(reportStream);

                // Only the header is read here to get the version; the stream is rewound before
                // the full load.
                xmlReader.ReadToFollowing("Report");

                // Get the Version attribute and parse it to a ReportVersion instance
                string versionString = xmlReader.GetAttribute("Version");
                ReportVersion version;
                // A missing Version attribute is treated as 0.0, which is below the current
                // version and so always goes through migration.
                if (String.IsNullOrEmpty(versionString))
                {
                    // versions prior to 12.1 didn't have the version attribute
                    version = new ReportVersion(0, 0);
                }
                else
                {
                    version = ReportVersion.Parse(versionString);
                }

                // Older definitions are migrated in memory, newer ones are rejected, and equal
                // ones are loaded directly.
                if (version < ReportVersion.CurrentVersion)
                {
                    // The StreamReader takes over the memory stream; the local is cleared so the
                    // finally block does not close it a second time.
                    MemoryStream newReportStream = null;
                    try
                    {
                        // Migrate the report using the ReportMigrator API
                        newReportStream = new MemoryStream();

                        // Let's make sure we are at the beginning of the input stream.
                        reportStream.Seek(0, System.IO.SeekOrigin.Begin);

                        // Migrate from version to version + 1 until it matches ReportVersion.CurrentVersion
                        ReportMigrator.Migrate(reportStream, newReportStream);

                        // Seek to the beginning of the output newReportStream before reading from it.
                        newReportStream.Seek(0, System.IO.SeekOrigin.Begin);

                        // use Data API to read the report model from a StreamReader of the new Xml data
                        using (StreamReader sr = new StreamReader(newReportStream))
                        {
                            // Note: This is ok, the disposing of the sr streamreader will close the streammemory.
                            newReportStream = null;

                            // Actually Read the report definition.
                            Infragistics.Reports.Report report = DataXmlReader.Load<Infragistics.Reports.Report>(sr,
                                new Infragistics.Models.Data.Serialization.DataXmlReaderSettings(DataXmlFormat.Xml));
                            // Event
                            RaiseDownloadCompletedEvent(report);
                            return report;
                        }
                    }
                    catch (Exception ex)
                    {
                        // notify about the error and let it continue externally        

                        string message = SR.ReportMigrationErrorMsg(version, ReportVersion.CurrentVersion);

                        // Both branches build the same kind of exception; the URI is included in
                        // the message only when the loader was created from one.
                        ReportLoaderException rle = _reportUri == null
                                             ? new ReportLoaderException(
                                                     new CannotReadReportEngineError(message).Message)
                                             : new ReportLoaderException(
                                                     new CannotReadReportEngineError(_reportUri, message).Message);

                        // Event
                        RaiseDownloadCompletedEvent(new ReportLoaderException(rle.Message, ex));
                        // After a failed migration the input stream is disposed, so a stream-based
                        // loader cannot be loaded again.
                        reportStream.Dispose();
                        // With a DownloadCompleted handler the error goes to that handler and null
                        // is returned; without one the raise method throws.
                        return null;
                    }
                    finally
                    {
                        if (newReportStream != null)
                        {
                            newReportStream.Close();
                        }
                    }
                }
                else if (version > ReportVersion.CurrentVersion)
                {
                    // A definition newer than this engine cannot be read, since migration only
                    // moves forward.
                    string message = SR.ReportDefinitionLoadErrorMsg(version, ReportVersion.CurrentVersion);

                    ReportLoaderException rle = _reportUri == null
                                            ? new ReportLoaderException(
                                                    new CannotReadReportEngineError(message).Message)
                                            : new ReportLoaderException(
                                                    new CannotReadReportEngineError(_reportUri, message).Message);

                    // Event
                    RaiseDownloadCompletedEvent(rle);
                    reportStream.Dispose();
                    return null;
                }

                // Let's make sure we are at the beginning of the input stream.
                reportStream.Seek(0, System.IO.SeekOrigin.Begin);

                // Disposing this reader also closes the input stream, so a loader built on a
                // stream or buffer reads it only once.
                using (StreamReader sr = new StreamReader(reportStream))
                {
                    // Actually Read the report definition.
                    Infragistics.Reports.Report report = DataXmlReader.Load<Infragistics.Reports.Report>(sr,
                        new Infragistics.Models.Data.Serialization.DataXmlReaderSettings(DataXmlFormat.Xml));
                    // Event
                    RaiseDownloadCompletedEvent(report);
                    return report;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a throw from a raise call above, lands here and is
                // re-raised; with no handler attached this throws the wrapped error out of the
                // method.
                ReportLoaderException rle = _reportUri == null
                                         ? new ReportLoaderException(
                                                 new CannotReadReportEngineError(ex.Message).Message, ex)
                                         : new ReportLoaderException(
                                                 new CannotReadReportEngineError(_reportUri, ex.Message).Message, ex);
                // Event
                RaiseDownloadCompletedEvent(rle);
                return null;
            }
        }

        private void RaiseDownloadCompletedEvent(Report report)
        {
            if (this.DownloadCompleted != null)
            {
                this.DownloadCompleted(this, new ReportDownloadCompletedEventArgs(report, null));
            }
        }

        /// <summary>
        /// Errors are never lost silently: with no subscribers the exception is thrown to the
        /// caller instead.
        /// </summary>
        private void RaiseDownloadCompletedEvent(Exception error)
        {
            if(this.DownloadCompleted != null)
            {
                this.DownloadCompleted(this, new ReportDownloadCompletedEventArgs(null, error));
            }
            else
            {
                throw error;
            }
        }

        /// <summary>
        /// Each read consumes the next registered resolver; once all are used it keeps returning
        /// the default resolver.
        /// </summary>
        private IReportUriResolver NextReportUriResolver
        {
            get
            {
                var provider = this._providers.Skip(this._providersExecuted).FirstOrDefault();

                if (provider != null)
                {
                    this._providersExecuted++;

                    return provider.Value;
                }

                return this._defaultUriResolver;
            }
        }

        /// <summary>
        /// Callback for the asynchronous path: null data means the current resolver could not find
        /// the report, so the next one is tried until the default resolver also fails.
        /// </summary>
        private void ReportUriResolverProviderReportResolved(UriResolverData uriResolverData)
        {
            if (uriResolverData == null)
            {
                if (this._reportUriResolver != this._defaultUriResolver)
                {
                    this._reportUriResolver = this.NextReportUriResolver;
                    this._reportUriResolver.Resolve(this._reportUri, this.ReportUriResolverProviderReportResolved);
                }
                else
                {
                    ReportLoaderException rle = this._reportUri == null
                                     ? new ReportLoaderException(new ReportDefinitionNotFoundEngineError(this._reportUri).Message)
                                     : new ReportLoaderException(new ReportDefinitionNotFoundEngineError(this._reportUri).Message);

                    // Event
                    RaiseDownloadCompletedEvent(rle);
                }
            }
            else
            {
                // The assembly is stored before parsing so LoadAssemblyFromUri returns it even if
                // the definition fails to read.
                this._reportAssembly = uriResolverData.RuntimeAssembly;

                GetReportFromStream(uriResolverData.ReportDefinitionStream);
            }
        }

        #endregion Private
        #region IReportLoader

        /// <summary>
        /// Returns null until a resolver has supplied data.
        /// </summary>
        public Assembly LoadAssemblyFromUri()
        {
            return this._reportAssembly;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Need to catch all possible errors.")]
        public void LoadReportAsync()
        {
            // The resolver counter is reset so each load walks the resolver list from the start.
            this._providersExecuted = 0;
            this._downloaded = false;

            if (this._reportStream != null)
            {
                this._reportStream.Position = 0L;

                Report report = this.GetReportFromStream(this._reportStream);

                this._downloaded = report != null;
            }
            else
            {
                if (!this._downloaded)
                {
                    this._providers = this._runtimeServices.ResolveAll<IReportUriResolver, IDictionary<string, object>>();

                    bool failed;

                    // Resolve is retried with the next resolver only when it throws; a resolver
                    // that reports "not found" is handled in the callback instead.
                    do
                    {
                        this._reportUriResolver = this.NextReportUriResolver;

                        try
                        {
                            this._reportUriResolver.Resolve(this._reportUri, ReportUriResolverProviderReportResolved);

                            failed = false;
                        }
                        catch
                        {
                            failed = true;

                            // A throw from the default resolver means every option is used up, so
                            // a not-found error is raised and the loop ends.
                            if (this._reportUriResolver == this._defaultUriResolver)
                            {
                                var error = new ReportDefinitionNotFoundEngineError(this._reportUri);
                                var exception = new ReportLoaderException(error.Message);

                                RaiseDownloadCompletedEvent(exception);

                                break;
                            }
                        }

                    } while (failed);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Need to catch all possible errors.")]
        public Report LoadReport()
        {
            this._providersExecuted = 0;
            this._downloaded = false;

            if (this._reportStream != null)
            {
                return GetReportFromStream(this._reportStream);
            }
            else
            {
                Report result = null;

                Exception loadingException = null;

                if (this._reportUri != null)
                {
                    // Resolvers are tried in order until one supplies data or the default resolver
                    // has been tried.
                    this._providers = this._runtimeServices.ResolveAll<IReportUriResolver, IDictionary<string, object>>();

                    do
                    {
                        this._reportUriResolver = this.NextReportUriResolver;

                        var resolverDataFound = false;

                        try
                        {
                            //NOTE: default timeout is set to 1 minute

                            var timeout = this._customTimeoutInSeconds != null
                                            ? new TimeSpan(0, 0, this._customTimeoutInSeconds.Value)
                                            : new TimeSpan(0, ReportLoaderSyncTimeout, 0);

                            // The wait blocks until the resolver calls back or the timeout passes;
                            // a resolver that calls back late can still set result afterwards.
                            var @event = new AutoResetEvent(false);

                            this._reportUriResolver.Resolve(this._reportUri,
                                resolverData =>
                                {
                                    if (resolverData != null)
                                    {
                                        try
                                        {
                                            // Data is counted as found once the resolver returns
                                            // it, even if parsing then fails; that error is
                                            // rethrown after the loop.
                                            resolverDataFound = true;

                                            result = GetReportFromStream(resolverData.ReportDefinitionStream);

                                            this._reportAssembly = resolverData.RuntimeAssembly;
                                        }
                                        catch (Exception ex)
                                        {
                                            loadingException = ex;
                                        }
                                    }

                                    @event.Set();
                                });

                            @event.WaitOne(timeout);
                        }
                        catch
                        {
                            // A resolver that throws is skipped and the next one is tried.
                            resolverDataFound = false;
                        }

                        if (resolverDataFound)
                        {
                            this._downloaded = true;

                            break;
                        }

                    } while (this._reportUriResolver != this._defaultUriResolver);
                }

                // After the default resolver fails the not-found error is raised; with no handler
                // it is thrown instead of returning null.
                if (!this._downloaded)
                {
                    var error = new ReportDefinitionNotFoundEngineError(this._reportUri);
                    var exception = new ReportLoaderException(error.Message);

                    RaiseDownloadCompletedEvent(exception);

                    return null;
                }
                else
                {
                    if (loadingException != null)
                    {
                        throw loadingException;
                    }
                    else
                    {
                        return result;
                    }
                }
            }
        }

        #endregion IReportLoader
        #region IDisposable
        public void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            // Streams, runtime services and the default resolver are released only on explicit
            // disposal; the flag makes repeated calls do nothing.
            if (disposing && this._reportStream != null)
            {
                this._reportStream.Dispose();
            }

            if (disposing && this._runtimeServices != null)
            {
                this._runtimeServices.Dispose();
            }

            var disposableDefaultReportUriResolver = this._defaultUriResolver as IDisposable;
            if (disposing && disposableDefaultReportUriResolver != null)
            {
                // Dispose it to clear them up
                disposableDefaultReportUriResolver.Dispose();
            }

            this._disposed = true;
        }

        #endregion IDisposable
        #endregion Methods
    }
}
