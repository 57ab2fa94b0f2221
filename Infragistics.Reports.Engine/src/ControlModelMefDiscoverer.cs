/*
 * Finds control factories through MEF composition. The constructor builds a composition container
 * over the system catalog and composes this object, which fills the four import collections with
 * lazily created factories tagged with metadata. Each Discover method filters one collection by
 * the control type in that metadata, and Dispose releases the container.
 */
namespace Infragistics.Reports.Engine
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Linq;


    [EngineService(typeof(IControlModelDiscoverer))]
    internal class ControlModelMefDiscoverer : IControlModelDiscoverer, IDisposable
    {
        /// <summary>
        /// Each entry is lazy, so a factory is created only when its Value is read; its metadata
        /// names the control type it serves.
        /// </summary>
        [ImportMany]
        internal IEnumerable<Lazy<Func<ReportItem, IControlValidatorHost, IReportItemValidator>, IControlFactoryMetadataView>> ValidatorFactories { get; set; }

        [ImportMany]
        internal IEnumerable<Lazy<Func<ReportItem, IControlProcessorHost, IReportItemProcessor>, IControlFactoryMetadataView>> ProcessorFactories { get; set; }

        [ImportMany]
        internal IEnumerable<Lazy<Func<Instance.ReportItem, IControlMeasurerHost, IReportItemMeasurer>, IControlFactoryMetadataView>> MeasurerFactories { get; set; }

        [ImportMany]
        internal IEnumerable<Lazy<Func<Instance.ReportItem, IControlPaginatorHost, IReportItemPaginator>, IControlFactoryMetadataView>> PaginatorFactories { get; set; }

        /// <summary>
        /// Gets the MEF catalogs from the service model for this discoverer and passes them to the
        /// other constructor.
        /// </summary>
        [ImportingConstructor]
        internal ControlModelMefDiscoverer(IServiceModelManager serviceModel)
            : this(serviceModel.GetService<IMefCatalogs, IControlModelDiscoverer>())
        {
        }

        internal ControlModelMefDiscoverer(IMefCatalogs mefCatalogs)
        {
            this.Container = new CompositionContainer(mefCatalogs.SystemCatalog);
            // Satisfies the ImportMany properties of this instance; the Discover methods rely on
            // these collections being filled here.
            AttributedModelServices.ComposeParts(this.Container, this);
        }

        protected CompositionContainer Container { get; set; }

        #region IControlModelDiscoverer interface

        public IEnumerable<Lazy<Func<ReportItem, IControlValidatorHost, IReportItemValidator>, IControlFactoryMetadataView>> DiscoverValidator(Type controlType)
        {
            // The filter is deferred and compares types exactly, so a factory declared for a base
            // type does not match; the result can hold zero, one or several factories.
            return this.ValidatorFactories.Where(factory => factory.Metadata.ControlType == controlType);
        }

        public IEnumerable<Lazy<Func<ReportItem, IControlProcessorHost, IReportItemProcessor>, IControlFactoryMetadataView>> DiscoverProcessor(Type controlType)
        {
            return this.ProcessorFactories.Where(factory => factory.Metadata.ControlType == controlType);
        }

        public IEnumerable<Lazy<Func<Instance.ReportItem, IControlMeasurerHost, IReportItemMeasurer>, IControlFactoryMetadataView>> DiscoverMeasurer(Type controlType)
        {
            return this.MeasurerFactories.Where(factory => factory.Metadata.ControlType == controlType);
        }

        public IEnumerable<Lazy<Func<Instance.ReportItem, IControlPaginatorHost, IReportItemPaginator>, IControlFactoryMetadataView>> DiscoverPaginator(Type controlType)
        {
            return this.PaginatorFactories.Where(factory => factory.Metadata.ControlType == controlType);
        }

        #endregion //IControlModelDiscoverer interface

        #region IDisposable interface

        public void Dispose()
        {
            // Disposing the container also disposes parts it created, so factories should not be
            // used after this call.
            this.Container.Dispose();
        }
        #endregion IDisposable interface
    }
}
