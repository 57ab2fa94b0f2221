// Stand-in for the Infragistics report core (engine service model over MEF), written from this
// project's calls. Not the vendor's code.
namespace Infragistics.Reports.Engine
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.ComponentModel.Composition.Primitives;
    using System.Linq;
    using Infragistics.Models.Data;
    using Infragistics.Reports.Engine.Data;

    /// <summary>Marks the services the engine composes; every EngineService export uses this contract.</summary>
    public interface IEngineService
    {
    }

    public enum EngineMode
    {
        Default = 0,
        Preview = 1
    }

    public interface ICancellationManager : IEngineService
    {
        void Cancel();
        bool IsCanceled { get; }
    }

    public interface IServiceModelManager
    {
        TService GetService<TService, TRequester>();
    }

    public interface IServiceModelConfiguration
    {
        bool IsServerProcessing { get; }
        bool UseTplForParallelTextMesuring { get; }
        IDictionary<string, ConnectionStringData> ConnectionStrings { get; }
    }

    /// <summary>Shared flags of one report run (kept by a report server in shared storage).</summary>
    public interface IReportStorage
    {
        void TurnOn(string key);
        void Turnoff(string key);
        bool IsTurnedOn(string key);
    }

    public interface IMefCatalogs
    {
        ComposablePartCatalog SystemCatalog { get; }
    }

    public interface IReportModel
    {
        double ContentWidth { get; }
        double ContentHeight { get; }
        Color ContentBackground { get; }
        Report ReportDefinition { get; }
        object ReportDocument { get; }
        PageSection PageHeader { get; }
        PageSection PageFooter { get; }
        DataSource GetDataSourceByName(string name);
    }

    internal interface IFragmentsManager
    {
        Instance.Section PageHeader { get; set; }
        Instance.Section PageFooter { get; set; }
        void AddToCurrentFragment(Instance.Section section);
        void Finish();
    }

    public interface IFragmentPaginator
    {
        void Validate();
    }

    public interface IReportSession
    {
        bool ProcessingFinished { get; set; }
    }

    public interface IDataSourceManager
    {
        void RemoveReportDataSources();
    }

    public interface IBindingManager
    {
        /// <summary>Resolves the bindings of an item; true when the item needs post-processing.</summary>
        bool ResolveBindings(IBindable bindable);
    }

    public interface IServiceModelFacade
    {
        IServiceModelConfiguration Configuration { get; }
        IEvaluationContext EvaluationContext { get; }
        IMappedResourcesManager ResourcesManager { get; }
    }

    /// <summary>
    /// Base of an engine service: gets the other services from the service model, on behalf of
    /// the service contract T.
    /// </summary>
    public abstract class ServiceModelFacade<T> : IServiceModelFacade, IEngineService
    {
        protected ServiceModelFacade(IServiceModelManager serviceModel)
        {
            DataContract.NotNull(serviceModel, "serviceModel");
            this.ServiceModel = serviceModel;
        }

        protected IServiceModelManager ServiceModel { get; private set; }

        public TService GetService<TService>()
        {
            return this.ServiceModel.GetService<TService, T>();
        }

        public IReportModel ReportModel { get { return this.GetService<IReportModel>(); } }
        internal IFragmentsManager FragmentsManager { get { return this.GetService<IFragmentsManager>(); } }
        public IFragmentPaginator FragmentPaginator { get { return this.GetService<IFragmentPaginator>(); } }
        public IReportSession ReportSession { get { return this.GetService<IReportSession>(); } }
        public IDataSourceManager DataSourceManager { get { return this.GetService<IDataSourceManager>(); } }
        public IControlModelManager ControlModel { get { return this.GetService<IControlModelManager>(); } }
        public ICancellationManager CancelationStatus { get { return this.GetService<ICancellationManager>(); } }
        public IPlanner Planner { get { return this.GetService<IPlanner>(); } }
        public IBindingManager BindingManager { get { return this.GetService<IBindingManager>(); } }
        public ISerializedDataSourcesManager SerializedDataManager { get { return this.GetService<ISerializedDataSourcesManager>(); } }
        public IServiceModelConfiguration Configuration { get { return this.GetService<IServiceModelConfiguration>(); } }
        public IEvaluationContext EvaluationContext { get { return this.GetService<IEvaluationContext>(); } }
        public IMappedResourcesManager ResourcesManager { get { return this.GetService<IMappedResourcesManager>(); } }
    }

    /// <summary>
    /// Composes the engine services: the parts exported with EngineServiceAttribute in the system
    /// catalog, in the given engine mode (a part for the mode wins over a mode-less one), plus the
    /// services the host registers itself (report storage, configuration, report model...).
    /// One instance of each service per manager.
    /// </summary>
    public sealed class ServiceModelManager : IServiceModelManager, IMefCatalogs, IDisposable
    {
        private readonly CompositionContainer container;
        private readonly IDictionary<Type, object> services = new Dictionary<Type, object>();
        private readonly EngineMode mode;

        public ServiceModelManager(ComposablePartCatalog systemCatalog, EngineMode mode = EngineMode.Default)
        {
            DataContract.NotNull(systemCatalog, "systemCatalog");
            this.SystemCatalog = systemCatalog;
            this.mode = mode;
            this.container = new CompositionContainer(systemCatalog);
            this.container.ComposeExportedValue<IServiceModelManager>(this);
            this.Register<IMefCatalogs>(this);
        }

        public ComposablePartCatalog SystemCatalog { get; private set; }

        public void Register<TService>(TService service)
        {
            lock (this.services)
                this.services[typeof(TService)] = service;
        }

        public TService GetService<TService, TRequester>()
        {
            lock (this.services)
            {
                object service;
                if (this.services.TryGetValue(typeof(TService), out service))
                    return (TService)service;
            }

            var export = this.container.GetExports<IEngineService, IDictionary<string, object>>()
                .Where(e => ServiceType(e.Metadata) == typeof(TService))
                .Where(e => EngineModeOf(e.Metadata) == (int)this.mode || EngineModeOf(e.Metadata) == 0)
                .OrderByDescending(e => EngineModeOf(e.Metadata) == (int)this.mode)
                .FirstOrDefault();
            if (export == null)
                throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "No engine service {0} is available for {1}.", typeof(TService).Name, typeof(TRequester).Name));

            var value = (TService)export.Value;
            lock (this.services)
            {
                object existing;
                if (this.services.TryGetValue(typeof(TService), out existing))
                    return (TService)existing;
                this.services[typeof(TService)] = value;
            }
            return value;
        }

        public void Dispose()
        {
            this.container.Dispose();
        }

        private static Type ServiceType(IDictionary<string, object> metadata)
        {
            object value;
            return metadata.TryGetValue("ServiceType", out value) ? value as Type : null;
        }

        private static int EngineModeOf(IDictionary<string, object> metadata)
        {
            object value;
            return metadata.TryGetValue("EngineMode", out value) && value is int ? (int)value : 0;
        }
    }

    public interface IControlFactoryMetadataView
    {
        Type ControlType { get; }
    }

    public interface IControlModelDiscoverer : IEngineService
    {
        IEnumerable<Lazy<Func<ReportItem, IControlValidatorHost, IReportItemValidator>, IControlFactoryMetadataView>> DiscoverValidator(Type controlType);
        IEnumerable<Lazy<Func<ReportItem, IControlProcessorHost, IReportItemProcessor>, IControlFactoryMetadataView>> DiscoverProcessor(Type controlType);
        IEnumerable<Lazy<Func<Instance.ReportItem, IControlMeasurerHost, IReportItemMeasurer>, IControlFactoryMetadataView>> DiscoverMeasurer(Type controlType);
        IEnumerable<Lazy<Func<Instance.ReportItem, IControlPaginatorHost, IReportItemPaginator>, IControlFactoryMetadataView>> DiscoverPaginator(Type controlType);
    }

    public interface IControlModelResolver : IEngineService
    {
        bool Resolve<TFactory>(Type controlType, out TFactory factory) where TFactory : class;
    }

    /// <summary>Finds the factory of a control type through the control model discoverer.</summary>
    [EngineService(typeof(IControlModelResolver))]
    internal sealed class ControlModelResolver : IControlModelResolver
    {
        private readonly IControlModelDiscoverer discoverer;

        [ImportingConstructor]
        public ControlModelResolver(IServiceModelManager serviceModel)
        {
            this.discoverer = serviceModel.GetService<IControlModelDiscoverer, IControlModelResolver>();
        }

        public bool Resolve<TFactory>(Type controlType, out TFactory factory) where TFactory : class
        {
            IEnumerable<Lazy<TFactory, IControlFactoryMetadataView>> found;
            if (typeof(TFactory) == typeof(Func<ReportItem, IControlValidatorHost, IReportItemValidator>))
                found = (IEnumerable<Lazy<TFactory, IControlFactoryMetadataView>>)this.discoverer.DiscoverValidator(controlType);
            else if (typeof(TFactory) == typeof(Func<ReportItem, IControlProcessorHost, IReportItemProcessor>))
                found = (IEnumerable<Lazy<TFactory, IControlFactoryMetadataView>>)this.discoverer.DiscoverProcessor(controlType);
            else if (typeof(TFactory) == typeof(Func<Instance.ReportItem, IControlMeasurerHost, IReportItemMeasurer>))
                found = (IEnumerable<Lazy<TFactory, IControlFactoryMetadataView>>)this.discoverer.DiscoverMeasurer(controlType);
            else if (typeof(TFactory) == typeof(Func<Instance.ReportItem, IControlPaginatorHost, IReportItemPaginator>))
                found = (IEnumerable<Lazy<TFactory, IControlFactoryMetadataView>>)this.discoverer.DiscoverPaginator(controlType);
            else
                throw new ArgumentException("Unknown control factory type: " + typeof(TFactory));

            var first = found.FirstOrDefault();
            factory = first == null ? null : first.Value;
            return factory != null;
        }
    }

    /// <summary>Base of the four control factory exports: a MEF export of a factory method, with the control type as metadata.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public abstract class ControlFactoryAttribute : ExportAttribute
    {
        protected ControlFactoryAttribute(Type contractType, Type controlType)
            : base(contractType)
        {
            this.ControlType = controlType;
        }

        public Type ControlType { get; private set; }
    }

    [MetadataAttribute]
    public sealed class ControlValidatorFactoryAttribute : ControlFactoryAttribute
    {
        public ControlValidatorFactoryAttribute(Type controlType)
            : base(typeof(Func<ReportItem, IControlValidatorHost, IReportItemValidator>), controlType) { }
    }

    [MetadataAttribute]
    public sealed class ControlProcessorFactoryAttribute : ControlFactoryAttribute
    {
        public ControlProcessorFactoryAttribute(Type controlType)
            : base(typeof(Func<ReportItem, IControlProcessorHost, IReportItemProcessor>), controlType) { }
    }

    [MetadataAttribute]
    public sealed class ControlMeasurerFactoryAttribute : ControlFactoryAttribute
    {
        public ControlMeasurerFactoryAttribute(Type controlType)
            : base(typeof(Func<Instance.ReportItem, IControlMeasurerHost, IReportItemMeasurer>), controlType) { }
    }

    [MetadataAttribute]
    public sealed class ControlPaginatorFactoryAttribute : ControlFactoryAttribute
    {
        public ControlPaginatorFactoryAttribute(Type controlType)
            : base(typeof(Func<Instance.ReportItem, IControlPaginatorHost, IReportItemPaginator>), controlType) { }
    }
}
