/*
 * Uses MEF to collect item renderers and hands out the one matching an element's type and the
 * current output platform. The constructor builds an aggregate catalog of this assembly plus
 * either the supplied renderer assemblies or, when none are supplied, a plug-in assembly chosen by
 * platform. It then composes the instance so the ImportMany field is filled. GetRenderer only
 * reads that field, so it relies on composition having finished in the constructor; Dispose
 * releases the container and catalogs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Reflection;
using Infragistics.Reports.Instance;
using Infragistics.Reports.Licensing;

namespace Infragistics.Reports.Engine
{
    /// <summary>
    /// MEF-based renderer item factory.
    /// Using existing item renderers, or if not - trying to discover that items with proper renderer.
    /// </summary>
    internal sealed class MefReportItemRendererFactory : IReportItemRendererFactory, IDisposable
    {
        #region Constants

        /// <summary>
        /// Declared before the constants it reads, which is harmless because constants are
        /// compile-time values and need no initialization order.
        /// </summary>
        internal static readonly string PdfRendererAssemblyFullName = AssemblyVersion.GetFullName(PdfRendererAssemblyName);
        private const string PdfRendererAssemblyName = "LordeDex.Reports.Pdf.v12.2";
        private const string PdfRendererAssemblyFileName = PdfRendererAssemblyName + ".dll";

        internal static readonly string ExcelRendererAssemblyFullName = AssemblyVersion.GetFullName(ExcelRendererAssemblyName);
        private const string ExcelRendererAssemblyName = "LordeDex.Reports.Excel.v12.2";
        private const string ExcelRendererAssemblyFileName = ExcelRendererAssemblyName + ".dll";


        #endregion Constants

        #region Fields

        private readonly AssemblyCatalog _thisAssembly;

        private readonly AggregateCatalog _catalogs;

        private readonly IEnumerable<Assembly> _availableRenderers;


        /// <summary>
        /// Filled by ComposeParts in the constructor with lazily created shared renderers and their
        /// metadata; AllowRecomposition lets the set follow later catalog changes.
        /// </summary>
        [ImportMany(AllowRecomposition = true, RequiredCreationPolicy = CreationPolicy.Shared)]
        private Lazy<IReportItemRenderer, IItemRendererMetadata>[] _itemRenderers;

        #endregion // Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MefReportItemRendererFactory"/> class.
        /// </summary>
        /// <param name="platform">The platform.</param>
        /// <param name="availableRenderers">The available renderers.</param>
        public MefReportItemRendererFactory(string platform, IEnumerable<Assembly> availableRenderers)
        {
            this._thisAssembly = new AssemblyCatalog(Assembly.GetExecutingAssembly());
            this._availableRenderers = availableRenderers;
            this._catalogs = new AggregateCatalog(this._thisAssembly);

            // A null renderer list lets the platform string pick one plug-in file: PDF and XPS
            // share one assembly, XLS and XLSX another, and any other value adds nothing beyond
            // this assembly. The match is case-sensitive, so "pdf" takes the default branch.
            if (this._availableRenderers == null)
            {
                switch (platform)
                {
                    case "PDF":
                    case "XPS":
                        var pluginpdfPreviewAssemblyCatalog = GetRendererAssemblyRelativeCurrentExecutingAssembly(PdfRendererAssemblyFileName);
                        // A missing plug-in is not an error; the factory then holds only this
                        // assembly's renderers.
                        if (pluginpdfPreviewAssemblyCatalog == null)
                        {
                            break;
                        }
                        this._catalogs.Catalogs.Add(pluginpdfPreviewAssemblyCatalog);
                        break;
                    case "XLS":
                    case "XLSX":
                        var pluginXlsAssemblyCatalog = GetRendererAssemblyRelativeCurrentExecutingAssembly(ExcelRendererAssemblyFileName);
                        if (pluginXlsAssemblyCatalog == null)
                        {
                            break;
                        }
                        this._catalogs.Catalogs.Add(pluginXlsAssemblyCatalog);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // With an explicit list, every given assembly is added and the platform plays no
                // part in choosing catalogs.
                foreach (Assembly a in availableRenderers)
                {
                    this._catalogs.Catalogs.Add(GetAssemblyCatalogFromAssembly(a));
                }
            }

            // Platform is set before composition, and ComposeParts runs last so every catalog is
            // present when the imports are satisfied.
            Container = new CompositionContainer(this._catalogs);
            Platform = platform;
            AttributedModelServices.ComposeParts(Container, this);
        }

        private static AssemblyCatalog GetRendererAssemblyRelativeCurrentExecutingAssembly(string assemblyName)
        {
            var assemblyLocation = Assembly.GetExecutingAssembly().GetAssemblyStoredUnderSameBasePath(assemblyName);
            if (assemblyLocation == null)
            {
                return null;
            }

            return GetAssemblyCatalogFromAssembly(assemblyLocation);
        }

        private static AssemblyCatalog GetAssemblyCatalogFromAssembly(Assembly assembly)
        {
            return new AssemblyCatalog(assembly);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Platform string.
        /// </summary>
        public string Platform
        {
            get;
            private set;
        }

        internal CompositionContainer Container
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Methods

        #region IReportItemRendererFactory Members

        /// <summary>
        /// Returns item renderer.
        /// </summary>
        /// <param name="item">Instance item.</param>
        /// <returns>Item renderer or null if there is no item renderer for such instance item</returns>
        public IReportItemRenderer GetRenderer(IRenderableElement item)
        {
            // A renderer matches when its metadata Platform contains this Platform and its
            // ReportItemType equals the element's exact runtime type, so a subclass does not match
            // a base-type renderer; the first match wins and Value creates or returns the shared
            // instance.
            var renderer = _itemRenderers.Where(r => r.Metadata.Platform.Contains(Platform) && r.Metadata.ReportItemType.Equals(item.GetType())).FirstOrDefault();

            return renderer == null ? null : renderer.Value;

        }

        #endregion // IReportItemRendererFactory Members

        public void Dispose()
        {
            // The container is disposed before the catalogs it was built on.
            Container.Dispose();
            this._catalogs.Dispose();
            this._thisAssembly.Dispose();
        }


        #endregion // Methods
    }
}
