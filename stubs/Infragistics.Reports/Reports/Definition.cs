// Stand-in for the Infragistics report core (namespace Infragistics.Reports: the report definition
// model), written from this project's calls. Plain properties only; not the vendor's code.
namespace Infragistics.Reports
{
    using System;
    using System.Collections.Generic;
    using Infragistics.Models.Data;
    using Infragistics.Reports.Engine.Data;
    using Infragistics.Reports.Expressions;

    public abstract class ModelItem : DataObject
    {
        public new ModelItem Parent
        {
            get { return base.Parent as ModelItem; }
        }
    }

    /// <summary>Identity of a definition item across processing passes.</summary>
    public sealed class DataId
    {
        private readonly Guid uuid = Guid.NewGuid();

        public Guid GetUuid()
        {
            return this.uuid;
        }
    }

    /// <summary>The rectangle an item covers in its container, in pixels.</summary>
    public sealed class DefinitionRectangle
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public interface IBindable
    {
    }

    public abstract class ReportItem : ModelItem, IBindable
    {
        private readonly List<Binding> bindings = new List<Binding>();
        private readonly DataId dataId = new DataId();

        protected ReportItem()
        {
            this.Visible = true;
            this.DefinitionRect = new DefinitionRectangle();
        }

        public string Name { get; set; }
        public bool Visible { get; set; }
        public Measure Width { get; set; }
        public Measure Height { get; set; }
        public DefinitionRectangle DefinitionRect { get; set; }
        public DataId DataId { get { return this.dataId; } }
        public IList<Binding> Bindings { get { return this.bindings; } }
    }

    public class Label : ReportItem, ILocalizableItem
    {
        public Label()
        {
            this.Text = string.Empty;
            this.FontFamily = string.Empty;
        }

        public string Text { get; set; }
        public string FontFamily { get; set; }
        public Color Background { get; set; }
        public Color BorderColor { get; set; }
        public Color Foreground { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        public Measure FontSize { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontWeight FontWeight { get; set; }
        public TextDecoration TextDecoration { get; set; }
        public TextAlign HorizontalTextAlignment { get; set; }
        public VerticalAlign VerticalTextAlignment { get; set; }
        public Language Language { get; set; }
        public CalendarType Calendar { get; set; }
        public bool CanGrow { get; set; }
    }

    public class TableColumn : ModelItem
    {
        public int ColumnNumber { get; set; }
        public int MergeLevel { get; set; }
    }

    public class TableRow : ModelItem
    {
        public Table Table { get; set; }
    }

    public class Table : ReportItem
    {
        private readonly DataCollection<TableColumn> columns;

        public Table()
        {
            this.columns = new DataCollection<TableColumn>(this, null);
        }

        public Color BorderColor { get; set; }
        public Thickness BorderThickness { get; set; }
        public Color GridLinesColor { get; set; }
        public Measure GridLinesThickness { get; set; }
        public bool KeepTogether { get; set; }
        public DataCollection<TableColumn> Columns { get { return this.columns; } }
    }

    public class Image : ReportItem
    {
    }

    public class PageBreak : ReportItem
    {
    }

    public class Chart : ReportItem
    {
    }

    public class HorizontalLine : ReportItem
    {
        public Measure LineThickness { get; set; }
    }

    public class DesignTimeSettings
    {
        public Measure DesignSurfaceWidth { get; set; }
    }

    public class PageSettings
    {
        public Measure OrientedWidth { get; set; }
        public Measure OrientedHeight { get; set; }
    }

    public class Report : ReportItem
    {
        private readonly DataCollection<SectionElement> sections;
        private readonly List<Parameter> parameters = new List<Parameter>();
        private readonly List<DataSource> dataSources = new List<DataSource>();

        public Report()
        {
            this.sections = new DataCollection<SectionElement>(this, null);
            this.PageSettings = new PageSettings();
        }

        public DataCollection<SectionElement> Sections { get { return this.sections; } }
        public IList<Parameter> Parameters { get { return this.parameters; } }
        public IList<DataSource> DataSources { get { return this.dataSources; } }
        public Thickness Margin { get; set; }
        public DesignTimeSettings DesignTimeSettings { get; set; }
        public PageSettings PageSettings { get; set; }
    }

    public abstract class SectionBase : ReportItem
    {
        private readonly DataCollection<ModelItem> children;

        protected SectionBase()
        {
            this.children = new DataCollection<ModelItem>(this, null);
        }

        public DataCollection<ModelItem> Children { get { return this.children; } }
        public Color Background { get; set; }
        public bool CanGrow { get; set; }
        public bool InsertPageBreakBefore { get; set; }
        public bool InsertPageBreakAfter { get; set; }
        public bool KeepTogether { get; set; }
    }

    public abstract class SectionElement : SectionBase
    {
    }

    public class Section : SectionElement
    {
    }

    public class ReportHeaderSection : SectionElement
    {
    }

    public class ReportFooterSection : SectionElement
    {
    }

    public abstract class PageSection : SectionElement
    {
    }

    public class PageHeaderSection : PageSection
    {
    }

    public class PageFooterSection : PageSection
    {
    }

    public abstract class SectionScope : SectionElement
    {
    }

    public class SectionIterator : SectionScope
    {
    }

    public class SectionGroupIterator : SectionScope
    {
    }

    /// <summary>A parameter of a data source: its value is a literal or "=Parameters.Name".</summary>
    public class DataSourceParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public abstract class DataSource
    {
        private readonly List<DataSourceParameter> parameters = new List<DataSourceParameter>();

        public string Name { get; set; }
        public IList<DataSourceParameter> Parameters { get { return this.parameters; } }
    }

    public class SqlDataSource : DataSource
    {
        public SqlDataSource()
        {
            this.Query = new Query();
        }

        /// <summary>Invariant name of the ADO.NET provider, looked up through DbProviderFactories.</summary>
        public string DataProvider { get; set; }
        public string ConnectionString { get; set; }
        public Query Query { get; set; }
    }

    public class ObjectDataSource : DataSource
    {
        /// <summary>The objects the data source hands out (any IEnumerable).</summary>
        public System.Collections.IEnumerable Data { get; set; }
    }

    public class ParameterDataSourceReference
    {
        public string DataSourceName { get; set; }
        public string ValueMember { get; set; }
        public string LabelMember { get; set; }
    }

    public class ParameterValidValues
    {
        public ParameterDataSourceReference DataSourceReference { get; set; }
    }

    public class Parameter
    {
        public string Name { get; set; }
        public ParameterValidValues ValidValues { get; set; }
    }

    public class Binding
    {
        public string Source { get; set; }
        public ParseResult Expression { get; private set; }

        public static void SetExpression(Binding binding, ParseResult parseResult)
        {
            binding.Expression = parseResult;
        }
    }

    public static class Cell
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ReportItem, object> rowSpans =
            new System.Runtime.CompilerServices.ConditionalWeakTable<ReportItem, object>();

        public static int GetRowSpan(ReportItem item)
        {
            object span;
            return item != null && rowSpans.TryGetValue(item, out span) ? (int)span : 1;
        }

        public static void SetRowSpan(ReportItem item, int rowSpan)
        {
            rowSpans.Remove(item);
            rowSpans.Add(item, rowSpan);
        }
    }

    public class EmbeddedFont
    {
        public string Name { get; set; }
        public byte[] Data { get; set; }
    }
}
