/*
 * Splits a table into page-sized tables. AppendPart moves records out of the source table into
 * child paginators: records at depth zero get the host's paginator, deeper ones a
 * TableScopePaginator, and a child that is still building keeps receiving records. Split applies
 * KeepTogether to the first chunk. ProcessPaginators then stacks the children's output into a
 * BufferedTable until one child stops short, and BuildResult closes that table, returns it and
 * resets the buffer. A private host wrapper gives all the children one shared stack of pagination
 * steps.
 */
namespace Infragistics.Reports.Engine
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Globalization;

	using Infragistics.Models.Data;
	using Infragistics.Reports.Instance;

	internal sealed class TablePaginator : ComposedPaginatorBase
	{
		#region Constructors

		internal TablePaginator(Table table, IControlPaginatorHost host)
		{
			this.Item = this.Table = table;
			this.Host = new TablePaginatorHost(host);
			this.Displaceable = true;
			this.FirstSplit = true;

			this.AppendPart(table, !table.SplittedItem);
		}

		#endregion
		#region Properties

		private Table Table { get; set; }
		private Table BufferedTable { get; set; }

		/// <summary>
		/// Space above the first record: the top border plus half a grid line, e.g. a 2px border
		/// and a 1px grid line give 2.5px.
		/// </summary>
		private double TopHeight
		{
			get { return this.Table.BorderThickness.Top.InPixels + this.Table.GridLinesThickness.InPixels / 2; }
		}

		private double BottomHeight
		{
			get { return this.Table.BorderThickness.Bottom.InPixels + this.Table.GridLinesThickness.InPixels / 2; }
		}

		private bool Displaceable { get; set; }

		/// <summary>
		/// Stays true until the first chunk is built, so KeepTogether only governs the first piece
		/// of the table.
		/// </summary>
		private bool FirstSplit { get; set; }
		#endregion

		#region Methods

		#region Public methods

		public override double Height
		{
			get
			{
				return base.Height
							+ this.Table.BorderThickness.Top.InPixels
							+ this.Table.BorderThickness.Bottom.InPixels
							+ this.Table.GridLinesThickness.InPixels;
			}
		}

		/// <summary>
		/// A Table is unpacked: its records are removed from it and appended one by one, with
		/// lastPart passed only with the final record, and its BuildState follows SplittedItem. A
		/// record goes to the last child while that child is building; once the child is no longer
		/// building, a new child is created for the record.
		/// </summary>
		public override bool AppendPart(ReportItem part, bool lastPart)
		{
			if (lastPart)
				this.BuildState = PaginatorBuildState.Built;

			Table table = part as Table;
			if (table != null)
			{
				this.BuildState = table.SplittedItem ? PaginatorBuildState.Building : PaginatorBuildState.Built;

				TableRecord[] records = table.Records.ToArray();
				table.Records.RemoveRange(records);
				TableRecord lastRecord = records.LastOrDefault();

				foreach (var record in records)
					this.AppendPart(record, lastPart && record == lastRecord);

				return true;
			}

			TableRecord tableRecord = part as TableRecord;
			if (tableRecord != null)
			{
				// After forwarding, only the child's BuildState is checked, not its return value.
				if (this.LastPaginator != null && this.LastPaginator.BuildState == PaginatorBuildState.Building)
				{
					this.LastPaginator.AppendPart(tableRecord, lastPart);
					if (this.LastPaginator.BuildState == PaginatorBuildState.Building)
						return true;
				}
	
				Paginators.Add(part.Depth > 0 ? new TableScopePaginator(tableRecord, this.Host, lastPart) : this.Host.GetPaginatorFor(tableRecord));
			}

			return true;
		}

		public override void DisplaceBy(double displacement)
		{
			// The buffered table moves with the item, so a chunk in progress keeps its offset.
			if (Math.Abs(displacement) > 0 && this.Displaceable)
			{
				this.Item.PositionYInPx += displacement;
				if (this.BufferedTable != null)
					this.BufferedTable.PositionYInPx += displacement;
			}
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "Table {0} '{1}'\n{2}", this.Item.GetPath(), this.Item.RelatedReportItem.Name, string.Join("\n", Paginators.OfType<ComposedPaginatorBase>()));
		}

		public override IEnumerable<ReportItem> Split(double currentAvailableHeight, double maximumAvailableHeight, out double totalHeight)
		{
			totalHeight = 0;

			// With KeepTogether on the first chunk, an unfinished table shorter than a full page
			// reports CannotSplit and waits. A complete table that overruns the current page but
			// fits a full page reports Moved.
			if (this.Table.RelatedTable.KeepTogether && this.FirstSplit)
			{
				if (this.BuildState == PaginatorBuildState.Building && this.Height < maximumAvailableHeight)
				{
					this.SplitState = PaginatorSplitState.CannotSplit;
					return Enumerable.Empty<ReportItem>();
				}

				if (this.BuildState == PaginatorBuildState.Built
					&& this.Item.PositionYInPx + this.Height > currentAvailableHeight
					&& this.Height <= maximumAvailableHeight)
				{
					this.SplitState = PaginatorSplitState.Moved;
					return Enumerable.Empty<ReportItem>();
				}
			}

			this.SplitState = PaginatorSplitState.Split;
			this.ProcessPaginators(ref currentAvailableHeight, maximumAvailableHeight);

			// CannotSplit also stops later displacement. Only a Split or NoSplit outcome builds a
			// chunk, and an empty result leaves totalHeight at 0.
			if (this.SplitState == PaginatorSplitState.CannotSplit || this.SplitState == PaginatorSplitState.Moved)
			{
				if (this.SplitState == PaginatorSplitState.CannotSplit)
					this.Displaceable = false;

				return Enumerable.Empty<ReportItem>();
			}

			return this.BuildResult(out totalHeight);
		}

		#endregion

		#region Public static methods
		[ControlPaginatorFactory(typeof(Table))]
		public static IReportItemPaginator TablePaginatorFactory(ReportItem item, IControlPaginatorHost host)
		{
			return new TablePaginator((Table)item, host);
		}
		#endregion

		#region


		/// <summary>
		/// Both borders come off the full page height. The buffer's position, height and bottom
		/// border come off the current space: e.g. 500px of current space, a buffer at Y 100
		/// holding only a 2.5px top, and a 2.5px bottom leave 395px for records.
		/// </summary>
		protected override void ProcessPaginators(ref double currentAvailableHeight, double maximumAvailableHeight)
		{
			this.BufferedTable = this.BufferedTable ?? (Table)this.Table.CreateNewEmptyReportItemBasedOn();

			if (!this.BufferedTable.Records.Any())
				this.BufferedTable.HeightInPx = this.TopHeight;

			maximumAvailableHeight -= this.TopHeight + this.BottomHeight;
			// Borders that alone are taller than a full page cannot be laid out.
			if (maximumAvailableHeight < 0)
			{
				throw new	InternalEngineException(SR.NotEnoughSpaceForContentErrorMsg);
			}

			currentAvailableHeight -= this.BufferedTable.PositionYInPx + this.BufferedTable.HeightInPx + this.BottomHeight;

			if (currentAvailableHeight < 0)
			{
				this.SplitState = PaginatorSplitState.Moved;
				return;
			}

			foreach (var paginator in Paginators)
			{
				double displacement;

				// build part
				foreach (TableRecord record in paginator.Split(currentAvailableHeight, maximumAvailableHeight, out displacement).Cast<TableRecord>())
				{
					// Each record is stacked at the buffer's running height and numbered by its
					// row in the buffer.
					record.PositionYInPx = this.BufferedTable.HeightInPx;
					record.Row = this.BufferedTable.Records.Count;
					this.BufferedTable.Records.Add(record);

					this.BufferHeight += record.HeightInPx;
					this.BufferedTable.HeightInPx += record.HeightInPx;
					currentAvailableHeight -= record.HeightInPx;
				}

				if (paginator.SplitState == PaginatorSplitState.CannotSplit)
					this.SplitState = PaginatorSplitState.CannotSplit;

				// A moved child moves the table only when nothing has been placed yet; otherwise
				// the placed records form the chunk. The loop stops at the first child that did
				// not finish with NoSplit, leaving the rest for the next page.
				if (paginator.SplitState == PaginatorSplitState.Moved && !this.BufferedTable.Records.Any())
					this.SplitState = PaginatorSplitState.Moved;

				if (paginator.SplitState != PaginatorSplitState.NoSplit)
					break;
			}

			this.CleanFinishedPaginators();

			// With every child done, an unfinished table that still has room reports CannotSplit
			// to wait for more records, while a complete one reports NoSplit.
			if (SplitState == PaginatorSplitState.Split && !Paginators.Any())
			{
				if (currentAvailableHeight > 0 && BuildState == PaginatorBuildState.Building)
					this.SplitState = PaginatorSplitState.CannotSplit;

				if (BuildState == PaginatorBuildState.Built)
					this.SplitState = PaginatorSplitState.NoSplit;
			}
		}

		protected override List<ReportItem> BuildResult(out double totalHeight)
		{
			Table table = this.BufferedTable;
			// The bottom border is added only when the chunk is closed. Resetting the position to
			// zero puts the continuation at the top of the next page.
			table.HeightInPx += this.BottomHeight;
			totalHeight = table.HeightInPx;

			this.BufferedTable = null;
			this.BufferHeight = 0;
			this.Item.PositionYInPx = 0;
			this.Displaceable = false;
			this.FirstSplit = false;

			return new List<ReportItem>() { table };
		}
		#endregion
		#region Host class
		/// <summary>
		/// Forwards paginator and clone requests to the wrapped host and keeps a stack with one
		/// step per open scope. Each call returns a copy of the stack, e.g. Open gives [0],
		/// SetPaginationStep(3) gives [3], Open gives [3, 0] and Close gives [3] again.
		/// </summary>
		private class TablePaginatorHost : IControlPaginatorHost
		{
			private readonly IList<int> paginationStep = new List<int>();

			internal TablePaginatorHost(IControlPaginatorHost host)
			{
				this.Host = host;
			}

			public IReportItemPaginator GetPaginatorFor(ReportItem reportItem)
			{
				return this.Host.GetPaginatorFor(reportItem);
			}

			public ReportItem Clone(ReportItem reportItem)
			{
				return this.Host.Clone(reportItem);
			}

			public int[] OpenPaginationScope()
			{
				this.paginationStep.Add(0);
				return this.PaginationStep;
			}

			/// <summary>
			/// With no open scope the index is -1 and the list indexer throws.
			/// </summary>
			public int[] SetPaginationStep(int step)
			{
				this.paginationStep[this.paginationStep.Count - 1] = step;
				return this.PaginationStep;
			}

			public int[] ClosePaginationScope()
			{
				this.paginationStep.RemoveAt(this.paginationStep.Count - 1);
				return this.PaginationStep;
			}

			public int[] PaginationStep
			{
				get { return this.paginationStep.ToArray(); }
			}

			public int PaginationDepth
			{
				get { return this.paginationStep.Count; }
			}

			private IControlPaginatorHost Host
			{
				get;
				set;
			}
		}
		#endregion
		#endregion
	}
}
