// Stand-in for the Infragistics report core (evaluation, planning, resources, loading and export
// contracts, helpers), written from this project's calls. Not the vendor's code.
namespace Infragistics.Reports.Engine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Infragistics.Models.Data;
    using Infragistics.Reports.Controls;
    using Infragistics.Reports.Expressions;
    using Infragistics.Reports.Expressions.Evaluation;
    using Infragistics.Reports.Instance;

    public class DataProcessingScheme
    {
        public string DataContext { get; set; }
        public string Where { get; set; }
        public string OrderBy { get; set; }
        public string GroupBy { get; set; }
    }

    public interface IEvaluationContext
    {
        void OpenDataContext(DataProcessingScheme scheme, IEnumerable data);
        void CloseDataContext();
        void SetCurrentItem(object currentItem);
        bool EnumerationStarted { get; }
        bool EnumerationFinished { get; set; }
        int[] ProcessingStep { get; }
        void IncrementStep();
        IControlProcessorContext BackupContext(IControlProcessorContext context);
        void RestoreContext(IControlProcessorContext context);
    }

    public interface IPlanner
    {
        bool SerializeDataSources { get; }
        IReportDataSource GetDataSourceFor(IDataRegion dataRegion);
        void RemoveDataSourceFor(IDataRegion dataRegion);
        IReportDataSource GetDataSourceById(Guid id);
        void RemoveDataSourceById(Guid id);
    }

    public interface ISerializedDataSourcesManager
    {
        void AddDataSource(Guid id, byte[] data);
        byte[] GetDataSource(Guid id);
    }

    public interface IMappedResourcesManager
    {
        bool CanUseLocalStorage { get; }
        string MappedUrlFromResource(byte[] resource, string kind, bool temporary);
        string MappedUrlFromFile(string file, string kind, bool temporary);
        string SaveResourceToFile(byte[] resource);
    }

    public interface IReportInstanceModelBuilder : IEngineService
    {
        void BuildReport();
    }

    // ---- loading ----

    public class UriResolverData
    {
        public UriResolverData(Stream reportDefinitionStream, Assembly runtimeAssembly)
        {
            this.ReportDefinitionStream = reportDefinitionStream;
            this.RuntimeAssembly = runtimeAssembly;
        }

        public Stream ReportDefinitionStream { get; private set; }
        public Assembly RuntimeAssembly { get; private set; }
    }

    public interface IReportUriResolver
    {
        void Resolve(Uri reportUri, Action<UriResolverData> result);
    }

    public interface IReportLoader
    {
    }

    public interface IRuntimeServices : IDisposable
    {
        IEnumerable<Lazy<T, TMetadata>> ResolveAll<T, TMetadata>();
    }

    /// <summary>Runtime services exported by the assemblies beside the engine (none in this stand-in's folder by default).</summary>
    public class RuntimeServiceManager : IRuntimeServices
    {
        private readonly System.ComponentModel.Composition.Hosting.CompositionContainer container;

        public RuntimeServiceManager()
            : this(new System.ComponentModel.Composition.Hosting.TypeCatalog())
        {
        }

        public RuntimeServiceManager(System.ComponentModel.Composition.Primitives.ComposablePartCatalog catalog)
        {
            this.container = new System.ComponentModel.Composition.Hosting.CompositionContainer(catalog);
        }

        public IEnumerable<Lazy<T, TMetadata>> ResolveAll<T, TMetadata>()
        {
            return this.container.GetExports<T, TMetadata>();
        }

        public void Dispose()
        {
            this.container.Dispose();
        }
    }

    public class ReportServerElement
    {
        public ReportServerElement()
        {
            this.ReportLoaderSyncTimeout = 1;
        }

        /// <summary>Minutes a synchronous load waits per resolver.</summary>
        public int ReportLoaderSyncTimeout { get; set; }
    }

    /// <summary>The engine's settings; none are read from a configuration file in this stand-in.</summary>
    public class ReportsConfigurationSection
    {
        public static ReportsConfigurationSection Instance { get { return null; } }

        public ReportServerElement ReportServer { get; set; }
    }

    // ---- export ----

    public interface IReportExporter
    {
    }

    public interface IReportExporterEventsNotifier
    {
        void NotifyExportProgress(int elementsProcessed, int totalElements, bool isSaving);
        void NotifyExportWarning(Exception warning);
    }

    public interface IAsyncReportProcessorAction<T>
    {
        Action<T> Result { get; }
        Action<Exception> AsyncError { get; }
    }

    public class AsyncReportProcessorAction<T> : IAsyncReportProcessorAction<T>
    {
        public Action<T> Result { get; set; }
        public Action<Exception> AsyncError { get; set; }
    }

    public interface IReportProcessor
    {
        Report ReportDefinition { get; }
        bool HasEndedProcessing();
        void GetPageRange(string range, IAsyncReportProcessorAction<IEnumerable<Page>> action);
    }

    public class RenderResult
    {
        public static readonly RenderResult RenderFailed = new RenderResult { IsSuccessful = false };

        public bool IsSuccessful { get; set; }
        public bool AddToRendered { get; set; }
        public object ObjectToAdd { get; set; }
    }

    public interface IReportItemRendererFactory
    {
        IReportItemRenderer GetRenderer(IRenderableElement element);
    }

    public interface IDocument
    {
        IDictionary<string, string> ExportPreferences { get; set; }
        void Export(Stream targetStream);
        RenderResult BeginRender(IRenderableElement element);
        RenderResult EndRender(IRenderableElement element);
        void Initialize(IBitmapRenderingService bitmapRenderingService, string platform, IReportItemRendererFactory itemRendererFactory,
            Report report, IEnumerable<EmbeddedFont> embeddedFonts, IReportExporterEventsNotifier exporterEventsNotifier);
    }

    public interface IReportItemRenderer
    {
        RenderResult BeginRender(IDocument document, IRenderableElement element);
        RenderResult EndRender(IDocument document, IRenderableElement element);
    }

    public interface IItemRendererMetadata
    {
        string[] Platform { get; }
        Type ReportItemType { get; }
    }

    public interface IRenderingSurfaceMetadata
    {
        string[] Platform { get; }
        Type ReportVisitor { get; }
    }

    // ---- helpers ----

    public static class DataContract
    {
        public static void NotNull(object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }

        public static void Precondition(Func<bool> condition, string message)
        {
            if (!condition())
                throw new InvalidOperationException(message);
        }
    }

    public static class Utilities
    {
        /// <summary>Blends a colour with its alpha over an opaque background.</summary>
        public static Color PerformAlphaBlending(Color color, Color background)
        {
            double a = color.A / 255.0;
            Func<byte, byte, byte> mix = (f, b) => (byte)Math.Round(f * a + b * (1 - a));
            return new Color(255, mix(color.R, background.R), mix(color.G, background.G), mix(color.B, background.B));
        }

        /// <summary>
        /// True when the data source a parameter takes its valid values from has a parameter bound
        /// to that same report parameter, directly or through other data sources.
        /// </summary>
        public static bool CheckIfDataSourceCausesRecursion(string parameterName, IEvaluationContext context,
            IEnumerable<Parameter> parameters, IEnumerable<DataSource> dataSources, string dataSourceName)
        {
            var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var pending = new Queue<string>(new[] { dataSourceName });
            while (pending.Count > 0)
            {
                var name = pending.Dequeue();
                if (!visited.Add(name))
                    continue;
                var dataSource = dataSources.FirstOrDefault(ds => string.Equals(ds.Name, name, StringComparison.OrdinalIgnoreCase));
                if (dataSource == null)
                    continue;
                foreach (var value in dataSource.Parameters.Select(p => p.Value ?? string.Empty))
                {
                    var match = System.Text.RegularExpressions.Regex.Match(value, @"^\s*=\s*Parameters\.(\w+)\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (!match.Success)
                        continue;
                    var referenced = match.Groups[1].Value;
                    if (string.Equals(referenced, parameterName, StringComparison.OrdinalIgnoreCase))
                        return true;
                    var other = parameters.FirstOrDefault(p => string.Equals(p.Name, referenced, StringComparison.OrdinalIgnoreCase));
                    if (other != null && other.ValidValues != null && other.ValidValues.DataSourceReference != null)
                        pending.Enqueue(other.ValidValues.DataSourceReference.DataSourceName);
                }
            }
            return false;
        }
    }

    /// <summary>Runs work on the UI thread; with no UI dispatcher here it runs on the calling thread.</summary>
    public static class UiThreadHelper
    {
        public static void DoInUiThread(Action action, Func<Exception, Exception> wrapError)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                throw wrapError(ex);
            }
        }

        public static T EvaluateInUiThread<T>(Func<T> function, Func<Exception, Exception> wrapError)
        {
            try
            {
                return function();
            }
            catch (Exception ex)
            {
                throw wrapError(ex);
            }
        }
    }

    public static class ReflectionHelper
    {
        public static T GetProperty<T>(object source, string name)
        {
            var property = source.GetType().GetProperty(name);
            return (T)property.GetValue(source, null);
        }

        /// <summary>Subscribes the named method of target to the named event of source; returns the delegate to unsubscribe.</summary>
        public static Delegate RegisterEventHandler(object source, string eventName, object target, string methodName)
        {
            var eventInfo = source.GetType().GetEvent(eventName);
            var method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, target, method);
            eventInfo.AddEventHandler(source, handler);
            return handler;
        }

        public static void UnregisterEventHandler(object source, string eventName, Delegate handler)
        {
            source.GetType().GetEvent(eventName).RemoveEventHandler(source, handler);
        }
    }

    /// <summary>
    /// Height of wrapped text. Real text layout is part of the renderer this stand-in leaves out;
    /// this estimate takes an average glyph width of half the font size and a line height of 1.2 times it.
    /// </summary>
    public static class TextMeasurer
    {
        public static double GetHeight(string text, string font, double sizeInPt, bool bold, bool italic, bool underline, double width, bool useTpl)
        {
            double sizeInPx = sizeInPt * 96.0 / 72.0;
            double charWidth = sizeInPx * (bold ? 0.55 : 0.5);
            int perLine = Math.Max(1, (int)(width / Math.Max(1, charWidth)));
            int lines = (text ?? string.Empty).Split('\n').Sum(line => Math.Max(1, (int)Math.Ceiling(line.Length / (double)perLine)));
            return lines * sizeInPx * 1.2;
        }
    }

    /// <summary>Copies an instance item: a new empty item based on it.</summary>
    public static class DragonSerializer
    {
        public static Instance.ReportItem Clone(object document, Instance.ReportItem item)
        {
            return item.CreateNewEmptyReportItemBasedOn();
        }
    }

    public static class AssemblyVersion
    {
        /// <summary>Full name of an assembly of this product: the given name with the core's version.</summary>
        public static string GetFullName(string name)
        {
            return name + ", Version=" + typeof(AssemblyVersion).Assembly.GetName().Version + ", Culture=neutral, PublicKeyToken=null";
        }
    }

    public static class LogSR
    {
        public const string ReportVisitorBase_ExportInitiated = "Export initiated.";
        public const string ReportVisitorBase_ExportAborted = "Export aborted.";
        public const string ReportVisitorBase_ExportCanceled = "Export canceled.";
        public const string ReportVisitorBase_ExportFinished = "Export finished.";
        public const string ReportVisitorBase_ExportingPage = "Exporting {0}.";
        public const string ReportInstanceModelBuilder_InternalEngineException = "Engine error while building the report.";
        public const string ReportInstanceModelBuilder_Exception = "Error while building the report.";
    }
}
