// Stand-in for the Infragistics report core (the services a host registers with the engine: report
// model, configuration, report storage, serialized data), written from this project's calls.
// Not the vendor's code.
namespace Infragistics.Reports.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Infragistics.Models.Data;
    using Infragistics.Reports.Engine.Data;

    /// <summary>The loaded report definition as the engine services see it.</summary>
    public class ReportModel : IReportModel
    {
        public ReportModel(Report report)
        {
            DataContract.NotNull(report, "report");
            this.ReportDefinition = report;
            this.ContentBackground = new Color(255, 255, 255, 255);
        }

        public Report ReportDefinition { get; private set; }
        public object ReportDocument { get { return this.ReportDefinition; } }
        public Color ContentBackground { get; set; }

        public double ContentWidth
        {
            get { return this.ReportDefinition.PageSettings.OrientedWidth.InPixels - this.ReportDefinition.Margin.Left.InPixels - this.ReportDefinition.Margin.Right.InPixels; }
        }

        public double ContentHeight
        {
            get { return this.ReportDefinition.PageSettings.OrientedHeight.InPixels - this.ReportDefinition.Margin.Top.InPixels - this.ReportDefinition.Margin.Bottom.InPixels; }
        }

        public PageSection PageHeader { get { return this.ReportDefinition.Sections.OfType<PageHeaderSection>().FirstOrDefault(); } }
        public PageSection PageFooter { get { return this.ReportDefinition.Sections.OfType<PageFooterSection>().FirstOrDefault(); } }

        public DataSource GetDataSourceByName(string name)
        {
            return this.ReportDefinition.DataSources.FirstOrDefault(ds => string.Equals(ds.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class ServiceModelConfiguration : IServiceModelConfiguration
    {
        public ServiceModelConfiguration()
        {
            this.ConnectionStrings = new Dictionary<string, ConnectionStringData>(StringComparer.OrdinalIgnoreCase);
        }

        public bool IsServerProcessing { get; set; }
        public bool UseTplForParallelTextMesuring { get; set; }
        public IDictionary<string, ConnectionStringData> ConnectionStrings { get; private set; }
    }

    /// <summary>Report storage kept in memory; every engine handed the same instance shares its flags.</summary>
    public class ReportStorage : IReportStorage
    {
        private readonly HashSet<string> flags = new HashSet<string>();

        public void TurnOn(string key) { lock (this.flags) this.flags.Add(key); }
        public void Turnoff(string key) { lock (this.flags) this.flags.Remove(key); }
        public bool IsTurnedOn(string key) { lock (this.flags) return this.flags.Contains(key); }
    }

    [EngineService(typeof(ISerializedDataSourcesManager))]
    internal class SerializedDataSourcesManager : ISerializedDataSourcesManager, IEngineService
    {
        private readonly Dictionary<Guid, byte[]> dataSources = new Dictionary<Guid, byte[]>();

        public void AddDataSource(Guid id, byte[] data) { lock (this.dataSources) this.dataSources[id] = data; }

        public byte[] GetDataSource(Guid id)
        {
            byte[] data;
            lock (this.dataSources) return this.dataSources.TryGetValue(id, out data) ? data : null;
        }
    }
}
