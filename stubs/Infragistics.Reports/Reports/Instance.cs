// Stand-in for the Infragistics report core (namespace Infragistics.Reports.Instance: the processed
// instance model besides Infragistics.Reports' own Label, Section and Table), written from this project's calls.
// Not the vendor's code.
namespace Infragistics.Reports.Instance
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Infragistics.Models.Data;

    public interface IRenderableElement
    {
    }

    public interface IPostProcessor
    {
        void PostProcessReportItem(ReportItem item);
    }

    public sealed class InstanceRectangle
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    /// <summary>Base of the processed items: position and size in pixels, flags and a path.</summary>
    public abstract class ReportItem : DataObject, IRenderableElement, IBindable
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ReportItem, Dictionary<string, object>> attached =
            new System.Runtime.CompilerServices.ConditionalWeakTable<ReportItem, Dictionary<string, object>>();

        protected ReportItem()
        {
            this.Visible = true;
            this.Path = new int[0];
        }

        public double PositionXInPx { get; set; }
        public double PositionYInPx { get; set; }
        public double WidthInPx { get; set; }
        public double HeightInPx { get; set; }
        public int ZIndex { get; set; }
        public bool Visible { get; set; }
        public bool BelongsToPageHeader { get; set; }
        public bool BelongsToPageFooter { get; set; }
        public bool RequiresPostProcessing { get; set; }
        public bool IsSearchable { get; set; }
        public bool SplittedItem { get; set; }
        public bool Continuation { get; set; }
        public bool IsHeader { get; set; }
        public bool IsFooter { get; set; }

        /// <summary>Position of the item in its data scopes, one step per level.</summary>
        public int[] Path { get; set; }

        public int Depth { get { return this.Path.Length; } }

        public InstanceRectangle InstanceRect
        {
            get
            {
                return new InstanceRectangle { Left = this.PositionXInPx, Top = this.PositionYInPx, Right = this.PositionXInPx + this.WidthInPx, Bottom = this.PositionYInPx + this.HeightInPx };
            }
        }

        public string GetPath()
        {
            return string.Join(".", this.Path);
        }

        public abstract Infragistics.Reports.ReportItem RelatedReportItem { get; }

        public abstract ReportItem CreateNewEmptyReportItemBasedOn();

        public virtual void Process(IPostProcessor visitor)
        {
            visitor.PostProcessReportItem(this);
        }

        public static string GetDataRequirementsProperties(ReportItem item) { return (string)Get(item, "DataRequirements"); }
        public static void SetDataRequirementsProperties(ReportItem item, string value) { Set(item, "DataRequirements", value); }
        public static void SetDataStoreLoaderTypeString(ReportItem item, string value) { Set(item, "DataStoreLoaderType", value); }
        public static void SetRequiresDeserialization(ReportItem item, bool value) { Set(item, "RequiresDeserialization", value); }

        private static object Get(ReportItem item, string key)
        {
            object value;
            return attached.GetOrCreateValue(item).TryGetValue(key, out value) ? value : null;
        }

        private static void Set(ReportItem item, string key, object value)
        {
            attached.GetOrCreateValue(item)[key] = value;
        }
    }

    /// <summary>An item that copies what it needs from its definition.</summary>
    public abstract class DefinedReportItem<TDefinition> : ReportItem where TDefinition : Infragistics.Reports.ReportItem
    {
        protected DefinedReportItem(TDefinition definition)
        {
            this.Definition = definition;
            if (definition != null)
            {
                this.Visible = definition.Visible;
                this.WidthInPx = definition.Width.InPixels;
                this.HeightInPx = definition.Height.InPixels;
            }
        }

        protected TDefinition Definition { get; private set; }

        public override Infragistics.Reports.ReportItem RelatedReportItem { get { return this.Definition; } }
    }

    public class Image : DefinedReportItem<Infragistics.Reports.Image>
    {
        public Image(Infragistics.Reports.Image definition) : base(definition) { }

        public byte[] ImageBytes { get; set; }
        public string ImageName { get; set; }
        public string ImageUrl { get; set; }

        public override ReportItem CreateNewEmptyReportItemBasedOn()
        {
            return new Image(this.Definition) { ImageBytes = this.ImageBytes, ImageName = this.ImageName, ImageUrl = this.ImageUrl };
        }
    }

    public class HorizontalLine : DefinedReportItem<Infragistics.Reports.HorizontalLine>
    {
        public HorizontalLine(Infragistics.Reports.HorizontalLine definition) : base(definition) { }

        public override ReportItem CreateNewEmptyReportItemBasedOn()
        {
            return new HorizontalLine(this.Definition);
        }
    }

    public class PageBreak : DefinedReportItem<Infragistics.Reports.PageBreak>
    {
        public PageBreak(Infragistics.Reports.PageBreak definition) : base(definition) { }

        public override ReportItem CreateNewEmptyReportItemBasedOn()
        {
            return new PageBreak(this.Definition);
        }
    }

    public class ChartSeries
    {
        public System.Collections.IEnumerable DataSource { get; set; }
    }

    public class Chart : DefinedReportItem<Infragistics.Reports.Chart>
    {
        private readonly List<ChartSeries> series = new List<ChartSeries>();

        public Chart(Infragistics.Reports.Chart definition) : base(definition) { }

        public IList<ChartSeries> ChartSeries { get { return this.series; } }

        public override ReportItem CreateNewEmptyReportItemBasedOn()
        {
            return new Chart(this.Definition);
        }
    }

    /// <summary>A processed part of the report: sections in processing order.</summary>
    public class Fragment : DefinedReportItem<Infragistics.Reports.ReportItem>
    {
        private readonly DataCollection<ReportItem> items;

        public Fragment() : base(null)
        {
            this.items = new DataCollection<ReportItem>(this, null);
        }

        public DataCollection<ReportItem> Items { get { return this.items; } }
        public double SafeHeight { get; set; }

        public override ReportItem CreateNewEmptyReportItemBasedOn()
        {
            return new Fragment();
        }
    }

    /// <summary>One page of the paginated report.</summary>
    public class Page : DefinedReportItem<Infragistics.Reports.ReportItem>
    {
        private readonly DataCollection<ReportItem> items;

        public Page() : base(null)
        {
            this.items = new DataCollection<ReportItem>(this, null);
        }

        public int PageNumber { get; set; }
        public DataCollection<ReportItem> Items { get { return this.items; } }

        public override ReportItem CreateNewEmptyReportItemBasedOn()
        {
            return new Page { PageNumber = this.PageNumber };
        }

        public override string ToString()
        {
            return "Page " + this.PageNumber;
        }
    }

    public class TableRecordField : DefinedReportItem<Infragistics.Reports.ReportItem>
    {
        public TableRecordField() : base(null)
        {
            this.RowSpan = 1;
        }

        public int Column { get; set; }
        public int RowSpan { get; set; }
        public ReportItem Item { get; set; }

        public override ReportItem CreateNewEmptyReportItemBasedOn()
        {
            return new TableRecordField { Column = this.Column, RowSpan = this.RowSpan, PositionXInPx = this.PositionXInPx, PositionYInPx = this.PositionYInPx, WidthInPx = this.WidthInPx, HeightInPx = this.HeightInPx };
        }
    }

    public class TableRecord : ReportItem
    {
        private readonly DataCollection<TableRecordField> fields;

        public TableRecord()
        {
            this.fields = new DataCollection<TableRecordField>(this, null);
        }

        public DataCollection<TableRecordField> Fields { get { return this.fields; } }
        public Infragistics.Reports.TableRow RelatedTableRow { get; set; }
        public int Row { get; set; }
        public double maxHeight { get; set; }

        public override Infragistics.Reports.ReportItem RelatedReportItem { get { return this.RelatedTableRow == null ? null : this.RelatedTableRow.Table; } }

        public override ReportItem CreateNewEmptyReportItemBasedOn()
        {
            return new TableRecord { RelatedTableRow = this.RelatedTableRow, Row = this.Row, Path = this.Path, IsHeader = this.IsHeader, IsFooter = this.IsFooter, PositionXInPx = this.PositionXInPx, PositionYInPx = this.PositionYInPx, WidthInPx = this.WidthInPx };
        }
    }

    public interface ICancelationProvider
    {
        bool Canceled { get; set; }
    }

    internal interface IReportItemVisitor
    {
        ICancelationProvider CancelationProvider { get; set; }
        void VisitEnter();
        void VisitLeave();
        void VisitEnter(Page item);
        void VisitLeave(Page item);
        void VisitEnter(Fragment item);
        void VisitLeave(Fragment item);
        void VisitEnter(Section item);
        void VisitLeave(Section item);
        void VisitEnter(Label item);
        void VisitLeave(Label item);
        void VisitEnter(Table item);
        void VisitLeave(Table item);
        void VisitEnter(TableRecord item);
        void VisitLeave(TableRecord item);
        void VisitEnter(TableRecordField item);
        void VisitLeave(TableRecordField item);
        void VisitEnter(Image item);
        void VisitLeave(Image item);
        void VisitEnter(HorizontalLine item);
        void VisitLeave(HorizontalLine item);
        void VisitEnter(Chart item);
        void VisitLeave(Chart item);
    }

    internal interface IReportItemVisitorWithTotalPages : IReportItemVisitor
    {
        int TotalPages { get; set; }
    }

    internal interface IVisited
    {
        void Accept(ReportItem element);
    }

    /// <summary>
    /// Walks an item tree depth first and hands each item to the matching VisitEnter/VisitLeave pair.
    /// </summary>
    internal class VisitedBase : IVisited
    {
        private readonly IReportItemVisitor visitor;

        public VisitedBase(IReportItemVisitor visitor)
        {
            this.visitor = visitor;
        }

        public void Accept(ReportItem element)
        {
            if (element == null || (this.visitor.CancelationProvider != null && this.visitor.CancelationProvider.Canceled))
                return;
            this.Visit(element, true);
            foreach (var child in Children(element))
                this.Accept(child);
            this.Visit(element, false);
        }

        private static IEnumerable<ReportItem> Children(ReportItem element)
        {
            if (element is Page) return ((Page)element).Items;
            if (element is Fragment) return ((Fragment)element).Items;
            if (element is Section) return ((Section)element).Items;
            if (element is Table) return ((Table)element).Records.Cast<ReportItem>();
            if (element is TableRecord) return ((TableRecord)element).Fields.Cast<ReportItem>();
            var field = element as TableRecordField;
            if (field != null && field.Item != null) return new[] { field.Item };
            return Enumerable.Empty<ReportItem>();
        }

        private void Visit(ReportItem e, bool enter)
        {
            var v = this.visitor;
            if (e is Page) { if (enter) v.VisitEnter((Page)e); else v.VisitLeave((Page)e); }
            else if (e is Fragment) { if (enter) v.VisitEnter((Fragment)e); else v.VisitLeave((Fragment)e); }
            else if (e is Section) { if (enter) v.VisitEnter((Section)e); else v.VisitLeave((Section)e); }
            else if (e is Label) { if (enter) v.VisitEnter((Label)e); else v.VisitLeave((Label)e); }
            else if (e is Table) { if (enter) v.VisitEnter((Table)e); else v.VisitLeave((Table)e); }
            else if (e is TableRecord) { if (enter) v.VisitEnter((TableRecord)e); else v.VisitLeave((TableRecord)e); }
            else if (e is TableRecordField) { if (enter) v.VisitEnter((TableRecordField)e); else v.VisitLeave((TableRecordField)e); }
            else if (e is Image) { if (enter) v.VisitEnter((Image)e); else v.VisitLeave((Image)e); }
            else if (e is HorizontalLine) { if (enter) v.VisitEnter((HorizontalLine)e); else v.VisitLeave((HorizontalLine)e); }
            else if (e is Chart) { if (enter) v.VisitEnter((Chart)e); else v.VisitLeave((Chart)e); }
        }
    }
}
