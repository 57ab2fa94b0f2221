// Stand-in for the Infragistics report core (control model contracts: processors, validators,
// measurers, paginators and their hosts, with plain default implementations), written from this
// project's calls. Not the vendor's code.
namespace Infragistics.Reports.Engine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Infragistics.Models.Data;
    using Infragistics.Reports.Expressions;
    using Infragistics.Reports.Expressions.Evaluation;
    using Infragistics.Reports.Primitives;

    public enum ProcessingStatus
    {
        None = 0,
        NotProcessed = None,
        FirstPass,
        Suspended,
        Finished,
        Completed = Finished
    }

    public enum PaginatorBuildState
    {
        Initializing = 0,
        Building = Initializing,
        Completed,
        Built = Completed,
        Finished
    }

    /// <summary>The section and table paginators name the shared states differently; the pairs share values.</summary>
    public enum PaginatorSplitState
    {
        AllReportItemTaken = 0,
        NoSplit = AllReportItemTaken,
        MoreAvailableSpaceRequired,
        CannotSplit = MoreAvailableSpaceRequired,
        KeepTogetherRepeatOnNewPage,
        Moved = KeepTogetherRepeatOnNewPage,
        MoreReportItemsMightExistOnNextPage,
        Split = MoreReportItemsMightExistOnNextPage,
        EmptyContainer,
        PartFit
    }

    public interface IReportItemProcessor
    {
        Instance.ReportItem ProcessItem(Rectangle boundaries);
        void Cancel();
        void Restart();
        ProcessingStatus ProcessingStatus { get; }
        ReportItem ReportItemDefinition { get; }
    }

    public interface IReportItemValidator
    {
        IEnumerable<EngineError> Validate();
    }

    public interface IReportItemMeasurer
    {
        IDisplacementManager Displacer { get; set; }
        bool MeasureAndRelayout();
    }

    public interface IReportItemPaginator
    {
        Instance.ReportItem Item { get; }
        PaginatorBuildState BuildState { get; }
        PaginatorSplitState SplitState { get; }
        double Height { get; }
        bool BreakBefore { get; }
        bool BreakAfter { get; }
        bool AppendPart(Instance.ReportItem part, bool lastPart);
        IEnumerable<Instance.ReportItem> Split(double currentAvailableHeight, double maximumAvailableHeight, out double totalHeight);
        void DisplaceBy(double displacement);
    }

    public interface IDataRegion
    {
        string DataContext { get; }
        string Where { get; }
        string OrderBy { get; }
        string GroupBy { get; }
    }

    public interface IControlProcessorHost
    {
        IReportItemProcessor GetProcessorFor(ReportItem reportItem);
        IEnumerable<BindingEngineError> ResolveBindings(IBindable bindable);
        void Cancel();
        bool IsCanceled { get; }
        IControlProcessorContext BackupContext(IControlProcessorContext context);
        void RestoreContext(IControlProcessorContext context);
        Color GetAlphaBlendedColor(Color color);
        IEnumerable OpenDataContextFor(IDataRegion dataRegion);
        void SetCurrentItem(IDataRegion dataRegion, object currentItem);
        void CloseDataContextFor(IDataRegion dataRegion);
        void EnumerationFinished();
        void IncrementStep();
        int[] ProcessingStep { get; }
        Rectangle AvailableSpace { get; }
    }

    public interface IControlValidatorHost
    {
        IReportItemValidator GetValidatorFor(ReportItem reportItem);
        IEnumerable<EngineError> ValidateBindings(ReportItem item);
        IEnumerable<EngineError> ValidateExpression(ReportItem item, string expression, bool forDataContext);
    }

    public interface IControlMeasurerHost
    {
        IReportItemMeasurer GetMeasurerFor(Instance.ReportItem reportItem);
        double GetHeight(string text, string font, double sizeInPt, bool bold, bool italic, bool underline, double width);
        IServiceModelConfiguration Configuration { get; }
    }

    public interface IControlPaginatorHost
    {
        IReportItemPaginator GetPaginatorFor(Instance.ReportItem reportItem);
        Instance.ReportItem Clone(Instance.ReportItem reportItem);
        int[] OpenPaginationScope();
        int[] SetPaginationStep(int step);
        int[] ClosePaginationScope();
        int[] PaginationStep { get; }
        int PaginationDepth { get; }
    }

    public interface IControlModelManager : IControlProcessorHost, IControlValidatorHost, IControlMeasurerHost, IControlPaginatorHost, IEngineService
    {
        IReportModel ReportModel { get; }
        IReportItemProcessor GetProcessor(ReportItem reportItem);
        IReportItemValidator GetValidator(ReportItem reportItem);
        IReportItemMeasurer GetMeasurer(Instance.ReportItem reportItem);
        IReportItemPaginator GetPaginator(Instance.ReportItem reportItem);
    }

    public interface IDisplacementManager
    {
        void NotifyNewInstanceToMeasure(Instance.ReportItem container);
        void AdjustControlTop(Instance.ReportItem item);
        void AdjustContainerHeight();
    }

    /// <summary>
    /// Moves items down by the growth of the items above them in the same container, and lets the
    /// container grow to hold its lowest item.
    /// </summary>
    public class DisplacementManagerForMeasuring : IDisplacementManager
    {
        private Instance.ReportItem container;
        private readonly List<Instance.ReportItem> placed = new List<Instance.ReportItem>();
        private readonly Dictionary<Instance.ReportItem, double> originalBottoms = new Dictionary<Instance.ReportItem, double>();

        public void NotifyNewInstanceToMeasure(Instance.ReportItem container)
        {
            this.container = container;
            this.placed.Clear();
            this.originalBottoms.Clear();
            var section = container as Instance.Section;
            if (section != null)
                foreach (var item in section.Items)
                    this.originalBottoms[item] = item.PositionYInPx;
        }

        public void AdjustControlTop(Instance.ReportItem item)
        {
            double top;
            if (!this.originalBottoms.TryGetValue(item, out top))
                top = item.PositionYInPx;
            double shift = 0;
            foreach (var above in this.placed)
            {
                double designBottom;
                this.originalBottoms.TryGetValue(above, out designBottom);
                if (designBottom <= top)
                    shift = Math.Max(shift, above.PositionYInPx + above.HeightInPx - top);
            }
            item.PositionYInPx = top + Math.Max(0, shift);
            this.placed.Add(item);
        }

        public void AdjustContainerHeight()
        {
            if (this.container == null || this.placed.Count == 0)
                return;
            this.container.HeightInPx = Math.Max(this.container.HeightInPx, this.placed.Max(i => i.PositionYInPx + i.HeightInPx));
        }
    }

    /// <summary>Tracks how far processing got through a section definition, for continuations on the next step.</summary>
    public class DisplacementManagerForProcessing
    {
        private Instance.ReportItem container;
        private double displacement;

        public double AccumulatedDefinitionProgress { get; private set; }

        public void NotifyNewInstanceToProcess(Instance.ReportItem container)
        {
            this.container = container;
            this.displacement = 0;
        }

        public double ComputeControlTop(ReportItem definition, bool continuation)
        {
            double top = definition.DefinitionRect.Top - (continuation ? this.AccumulatedDefinitionProgress : 0);
            return Math.Max(0, top + this.displacement);
        }

        public void NotifyControlMeasures(Instance.ReportItem instance)
        {
            var definition = instance.RelatedReportItem;
            if (definition == null)
                return;
            double designHeight = definition.DefinitionRect.Bottom - definition.DefinitionRect.Top;
            this.displacement = Math.Max(this.displacement, instance.HeightInPx - designHeight);
        }

        public void AdjustContainerHeight()
        {
            if (this.container != null)
            {
                this.AccumulatedDefinitionProgress += this.container.HeightInPx - this.displacement;
            }
        }
    }

    /// <summary>The validator of items with no own validator: checks the item's bindings.</summary>
    public class DefaultControlValidator : IReportItemValidator
    {
        public DefaultControlValidator(ReportItem item, IControlValidatorHost host)
        {
            this.Item = item;
            this.Host = host;
        }

        protected ReportItem Item { get; private set; }
        protected IControlValidatorHost Host { get; private set; }

        public virtual IEnumerable<EngineError> Validate()
        {
            return this.Host.ValidateBindings(this.Item);
        }
    }

    /// <summary>The measurer of items with a fixed size: nothing grows.</summary>
    public class DefaultControlMeasurer : IReportItemMeasurer
    {
        public DefaultControlMeasurer(Instance.ReportItem item, IControlMeasurerHost host)
        {
            this.Item = item;
            this.Host = host;
        }

        protected Instance.ReportItem Item { get; private set; }
        protected IControlMeasurerHost Host { get; private set; }
        public IDisplacementManager Displacer { get; set; }

        public virtual bool MeasureAndRelayout()
        {
            return false;
        }
    }

    /// <summary>The paginator of an item that is never split: it is taken whole or moved to the next page.</summary>
    public class DefaultControlPaginator : IReportItemPaginator
    {
        public DefaultControlPaginator(Instance.ReportItem item, IControlPaginatorHost host)
        {
            this.Item = item;
            this.Host = host;
            this.BuildState = PaginatorBuildState.Completed;
        }

        protected IControlPaginatorHost Host { get; private set; }
        public Instance.ReportItem Item { get; private set; }
        public PaginatorBuildState BuildState { get; protected set; }
        public PaginatorSplitState SplitState { get; protected set; }
        public double Height { get { return this.Item.PositionYInPx + this.Item.HeightInPx; } }
        public bool BreakBefore { get { return false; } }
        public bool BreakAfter { get { return false; } }

        public bool AppendPart(Instance.ReportItem part, bool lastPart)
        {
            return false;
        }

        public IEnumerable<Instance.ReportItem> Split(double currentAvailableHeight, double maximumAvailableHeight, out double totalHeight)
        {
            if (this.Height <= currentAvailableHeight)
            {
                totalHeight = this.Height;
                this.SplitState = PaginatorSplitState.AllReportItemTaken;
                this.BuildState = PaginatorBuildState.Finished;
                return new[] { this.Item };
            }
            totalHeight = 0;
            this.SplitState = PaginatorSplitState.KeepTogetherRepeatOnNewPage;
            this.Item.PositionYInPx = 0;
            return Enumerable.Empty<Instance.ReportItem>();
        }

        public void DisplaceBy(double displacement)
        {
            this.Item.PositionYInPx += displacement;
        }
    }

    /// <summary>
    /// Base of the paginators made of child paginators: the children's split results are buffered
    /// until the available height runs out.
    /// </summary>
    public abstract class ComposedPaginatorBase : IReportItemPaginator
    {
        private readonly List<IReportItemPaginator> paginators = new List<IReportItemPaginator>();

        public Instance.ReportItem Item { get; protected set; }
        public IControlPaginatorHost Host { get; protected set; }
        public PaginatorBuildState BuildState { get; protected set; }
        public PaginatorSplitState SplitState { get; protected set; }
        public int[] Path { get; protected set; }
        public int Depth { get { return this.Path == null ? 0 : this.Path.Length; } }
        protected List<IReportItemPaginator> Paginators { get { return this.paginators; } }
        protected IReportItemPaginator LastPaginator { get { return this.paginators.LastOrDefault(); } }
        protected List<Instance.ReportItem> Buffer { get; set; }
        protected double BufferHeight { get; set; }
        protected double HeadersHeight { get; set; }
        protected double FootersHeight { get; set; }

        public virtual double Height { get { return this.paginators.Sum(p => p.Height); } }
        public virtual bool BreakBefore { get { return false; } }
        public virtual bool BreakAfter { get { return false; } }

        public abstract bool AppendPart(Instance.ReportItem part, bool lastPart);

        public virtual IEnumerable<Instance.ReportItem> Split(double currentAvailableHeight, double maximumAvailableHeight, out double totalHeight)
        {
            this.SplitState = PaginatorSplitState.MoreReportItemsMightExistOnNextPage;
            currentAvailableHeight -= this.HeadersHeight + this.FootersHeight;
            this.ProcessPaginators(ref currentAvailableHeight, maximumAvailableHeight);
            return this.BuildResult(out totalHeight);
        }

        public virtual void DisplaceBy(double displacement)
        {
            foreach (var paginator in this.paginators)
                paginator.DisplaceBy(displacement);
        }

        protected virtual void ProcessPaginators(ref double currentAvailableHeight, double maximumAvailableHeight)
        {
            this.Buffer = this.Buffer ?? new List<Instance.ReportItem>();
            foreach (var paginator in this.paginators)
            {
                double height;
                var items = paginator.Split(currentAvailableHeight, maximumAvailableHeight, out height).ToList();
                this.Buffer.AddRange(items);
                this.BufferHeight += height;
                currentAvailableHeight -= height;
                if (paginator.SplitState != PaginatorSplitState.AllReportItemTaken)
                {
                    this.SplitState = paginator.SplitState;
                    break;
                }
            }
            this.CleanFinishedPaginators();
            if (this.paginators.Count == 0 && this.BuildState != PaginatorBuildState.Initializing)
                this.SplitState = PaginatorSplitState.AllReportItemTaken;
        }

        protected virtual List<Instance.ReportItem> BuildResult(out double totalHeight)
        {
            var result = this.Buffer ?? new List<Instance.ReportItem>();
            totalHeight = this.BufferHeight;
            this.Buffer = null;
            this.BufferHeight = 0;
            return result;
        }

        protected void CleanFinishedPaginators()
        {
            this.paginators.RemoveAll(p => p.SplitState == PaginatorSplitState.AllReportItemTaken && p.BuildState != PaginatorBuildState.Initializing);
        }
    }

    /// <summary>Base of the section scope paginators: parts open, join or close a scope by their path.</summary>
    public abstract class SectionScopePaginatorBase : ComposedPaginatorBase
    {
        protected readonly List<Instance.ReportItem> Headers = new List<Instance.ReportItem>();
        protected readonly List<Instance.ReportItem> Footers = new List<Instance.ReportItem>();

        protected abstract bool MustOpen(Instance.ReportItem part);
        protected abstract bool MustClose(Instance.ReportItem part);
        protected abstract void Open(Instance.ReportItem part, bool lastPart);
        protected abstract void Close();

        public override bool AppendPart(Instance.ReportItem part, bool lastPart)
        {
            if (lastPart)
                this.BuildState = PaginatorBuildState.Completed;
            var last = this.LastPaginator;
            if (last != null && last.BuildState == PaginatorBuildState.Initializing && last.AppendPart(part, lastPart))
                return true;
            if (this.MustClose(part))
            {
                this.Close();
                return false;
            }
            if (this.MustOpen(part))
            {
                this.Open(part, lastPart);
                return true;
            }
            if (part.IsHeader)
            {
                this.Headers.Add(part);
                this.HeadersHeight += part.HeightInPx;
            }
            else if (part.IsFooter)
            {
                this.Footers.Add(part);
                this.FootersHeight += part.HeightInPx;
            }
            else
            {
                this.Paginators.Add(this.Host.GetPaginatorFor(part));
            }
            return true;
        }

        /// <summary>True when the part belongs to another scope depth than this paginator.</summary>
        protected bool ScopeChanged(Instance.ReportItem part)
        {
            return part.Path.Length < this.Depth;
        }
    }

    /// <summary>Opens a pagination scope for the parts of one data scope.</summary>
    public class SectionScopePaginator : SectionScopePaginatorBase
    {
        public SectionScopePaginator(Instance.ReportItem part, IControlPaginatorHost host, bool lastPart)
        {
            this.Item = part;
            this.Host = host;
            this.Path = host.OpenPaginationScope();
            this.AppendPart(part, lastPart);
        }

        protected override bool MustOpen(Instance.ReportItem part) { return false; }

        protected override bool MustClose(Instance.ReportItem part) { return this.ScopeChanged(part); }

        protected override void Open(Instance.ReportItem part, bool lastPart) { }

        protected override void Close()
        {
            this.Host.ClosePaginationScope();
            this.BuildState = PaginatorBuildState.Finished;
        }
    }

    /// <summary>Runs a sequence of processors one step at a time.</summary>
    public class ProcessingCursor
    {
        private readonly List<IReportItemProcessor> processors;
        private int index;

        public ProcessingCursor(IEnumerable<IReportItemProcessor> processors)
        {
            this.processors = processors.ToList();
        }

        public bool HasMore { get { return this.index < this.processors.Count; } }

        public void Next(Rectangle availableSpace, Action<Instance.ReportItem, ProcessingStatus> stepAction)
        {
            var processor = this.processors[this.index];
            var item = processor.ProcessItem(availableSpace);
            if (processor.ProcessingStatus == ProcessingStatus.Finished || processor.ProcessingStatus == ProcessingStatus.None)
                this.index++;
            if (stepAction != null)
                stepAction(item, processor.ProcessingStatus);
        }

        public void Restart()
        {
            foreach (var processor in this.processors)
                processor.Restart();
            this.index = 0;
        }
    }

    /// <summary>Walks the rows of a data region: Open, Do per row, Next, Close.</summary>
    public class DataCursor
    {
        private readonly Func<IEnumerable> open;
        private IEnumerator rows;

        public DataCursor(Func<IEnumerable> open)
        {
            this.open = open;
        }

        public bool HasMore { get; private set; }
        public object Current { get { return this.rows.Current; } }

        public void Open(Action action)
        {
            var data = this.open();
            this.rows = (data ?? new object[0]).GetEnumerator();
            this.HasMore = this.rows.MoveNext();
            if (action != null) action();
        }

        public void Do(Action<object> action)
        {
            if (action != null) action(this.rows.Current);
        }

        public void Next(Action action)
        {
            this.HasMore = this.rows.MoveNext();
            if (action != null) action();
        }

        public void Close(Action action)
        {
            this.HasMore = false;
            if (action != null) action();
        }
    }

    /// <summary>
    /// Base of the processors of a data scope (section iterators). Processing the scope's content
    /// sections needs the report core's definition of that content, which this stand-in leaves out:
    /// the content cursors are empty and the data cursor walks the region's rows.
    /// </summary>
    public abstract class DataScopeProcessor : IReportItemProcessor
    {
        private static readonly IReportItemProcessor[] NoProcessors = new IReportItemProcessor[0];

        protected DataScopeProcessor(SectionScope scope, IControlProcessorHost host)
        {
            this.Scope = scope;
            this.Host = host;
            this.DataCursor = new DataCursor(() => this.Region == null ? null : host.OpenDataContextFor(this.Region));
            this.SummaryHeadersCursor = new ProcessingCursor(NoProcessors);
            this.SummaryFootersCursor = new ProcessingCursor(NoProcessors);
            this.TopContentCursor = new ProcessingCursor(NoProcessors);
            this.ContentHeadersCursor = new ProcessingCursor(NoProcessors);
            this.ContentFootersCursor = new ProcessingCursor(NoProcessors);
            this.ContentDetailsCursor = new ProcessingCursor(NoProcessors);
            this.BottomContentCursor = new ProcessingCursor(NoProcessors);
        }

        protected SectionScope Scope { get; private set; }
        protected IControlProcessorHost Host { get; private set; }
        protected IDataRegion Region { get { return this.Scope as IDataRegion; } }
        protected DataCursor DataCursor { get; private set; }
        protected ProcessingCursor SummaryHeadersCursor { get; private set; }
        protected ProcessingCursor SummaryFootersCursor { get; private set; }
        protected ProcessingCursor TopContentCursor { get; private set; }
        protected ProcessingCursor ContentHeadersCursor { get; private set; }
        protected ProcessingCursor ContentFootersCursor { get; private set; }
        protected ProcessingCursor ContentDetailsCursor { get; private set; }
        protected ProcessingCursor BottomContentCursor { get; private set; }
        protected bool Canceled { get { return this.Host.IsCanceled; } }
        protected Rectangle AvailableSpace { get { return this.Host.AvailableSpace; } }

        public ProcessingStatus ProcessingStatus { get; protected set; }
        public ReportItem ReportItemDefinition { get { return this.Scope; } }

        public abstract Instance.ReportItem ProcessItem(Rectangle boundaries);

        public void Cancel()
        {
            this.Host.Cancel();
        }

        public void Restart()
        {
            this.ProcessingStatus = ProcessingStatus.None;
        }

        protected void StepAction(Instance.ReportItem item, ProcessingStatus status) { }
        protected void HeaderStepAction(Instance.ReportItem item, ProcessingStatus status) { if (item != null) item.IsHeader = true; }
        protected void FooterStepAction(Instance.ReportItem item, ProcessingStatus status) { if (item != null) item.IsFooter = true; }
        protected void OpenAction() { this.ProcessingStatus = ProcessingStatus.FirstPass; }
        protected void NextAction() { this.Host.IncrementStep(); }
        protected void ItemAction(object row) { if (this.Region != null) this.Host.SetCurrentItem(this.Region, row); }
        protected void CloseAction() { if (this.Region != null) this.Host.CloseDataContextFor(this.Region); }
        protected void EnumerationFinished() { this.Host.EnumerationFinished(); }
    }
}
