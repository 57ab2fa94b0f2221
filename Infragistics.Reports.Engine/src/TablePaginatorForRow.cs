/*
 * Paginates one table record as a single unit that is complete once created and refuses further
 * parts and displacement. On Split it either defers the record to the next page or returns it, cut
 * down to the space left when it cannot fit even a full page.
 */
namespace Infragistics.Reports.Engine
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;

	using Infragistics.Models.Data;
	using Infragistics.Reports.Instance;

	internal sealed class TablePaginatorForRow : IReportItemPaginator
	{
		#region Constructors

		internal TablePaginatorForRow(TableRecord record, IControlPaginatorHost host)
		{
			this.Item = this.Record = record;
			this.Host = host;
			this.BuildState = PaginatorBuildState.Built;
		}

		#endregion

		#region Properties

		private TableRecord Record { get; set; }
		private IControlPaginatorHost Host { get; set; }

		#endregion

		#region IReportItemPaginator Members

		public double Height
		{
			get { return this.Record.HeightInPx; }
		}

		public ReportItem Item
		{
			get;
			private set;
		}

		public PaginatorBuildState BuildState
		{
			get;
			private set;
		}

		public PaginatorSplitState SplitState
		{
			get;
			private set;
		}

		public bool BreakBefore { get { return false; } }

		public bool BreakAfter { get { return false; } }

		public bool AppendPart(ReportItem part, bool lastPart)
		{
			throw new InvalidOperationException();
		}

		public IEnumerable<ReportItem> Split(double currentAvailableHeight, double maximumAvailableHeight, out double totalHeight)
		{
			totalHeight = 0;
			// Reports Moved when the record misses the current space but fits a full page, e.g. a
			// 120px record with 100px left and 800px per page.
			if (this.Record.HeightInPx > currentAvailableHeight && this.Record.HeightInPx <= maximumAvailableHeight)
			{
				this.SplitState = PaginatorSplitState.Moved;
				return Enumerable.Empty<ReportItem>();
			}

			this.SplitState = PaginatorSplitState.NoSplit;

			// Only a record taller than a full page reaches this branch. It is clipped to the
			// remaining space, and each field is limited to that height less twice its top offset,
			// e.g. 100px left and an offset of 5 give 90px. The cut-off part is not carried over.
			if (this.Record.HeightInPx > currentAvailableHeight)
			{
				this.Record.HeightInPx = currentAvailableHeight;

				foreach (var field in this.Record.Fields.Where(field => field.HeightInPx > currentAvailableHeight - 2 * field.PositionYInPx))
				{
					field.Item.HeightInPx
						= field.HeightInPx
						= currentAvailableHeight - 2 * field.PositionYInPx;
				}
			}

			totalHeight = this.Record.HeightInPx;
			// A record with a parent is returned as a host clone; one without a parent is returned
			// itself.
			return new List<ReportItem>() { (this.Record.Parent == null ? this.Record : this.Host.Clone(this.Record)) };
		}

		public void DisplaceBy(double displacement)
		{
			throw new NotSupportedException();
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0} {1}",
				this.Item.GetDataType().Name, this.Item.RelatedReportItem.Name);
		}

		#endregion

		#region Public static methods
		[ControlPaginatorFactory(typeof(TableRecord))]
		public static IReportItemPaginator TableRecordPaginatorFactory(ReportItem item, IControlPaginatorHost host)
		{
			return new TablePaginatorForRow((TableRecord)item, host);
		}
		#endregion
	}
}
