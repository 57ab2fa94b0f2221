/*
 * Paginates one step of a scope: a run of records whose paths match the step path. The constructor
 * writes the record's entry into the host's step stack and takes as merge columns the table
 * columns whose MergeLevel equals its depth. Records with deeper paths open nested
 * TableScopePaginators. When a chunk is built, row-spanning cells are cut first, then the merge
 * columns of every later record are folded into the first record, and the base adds the headers
 * and footers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Infragistics.Reports.Engine
{
	using Infragistics.Reports.Instance;

	/// <summary>
	/// Paginates one step of a table scope and merges the cells of the columns marked for merging at its depth
	/// </summary>
	internal sealed class TableStepPaginator : TableScopePaginatorBase
	{
		#region Fields
		private int[] ColumnsToMerge { get; set; }
		#endregion
		internal TableStepPaginator(ReportItem part, IControlPaginatorHost host, bool lastPart)
		{
			this.Host = host;
			// The step is the record's path entry at the innermost open level, e.g. depth 2 with
			// path [3, 5, 0] gives 5.
			this.Path = this.Host.SetPaginationStep(part.Path[this.Host.PaginationDepth - 1]);
			this.AppendPart(part, lastPart);
			this.ColumnsToMerge = this.GetColumnsToMerge((TableRecord)part);
		}

		#region Misc

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}Step {1} H: {2} F: {3}\n{4}",
				new string('\t', this.Depth - 1), string.Join(".", this.Path), this.Headers.Count, this.Footers.Count, string.Join("\n", Paginators.OfType<ComposedPaginatorBase>()));
		}

		#endregion

		#region Overriden Methods

		protected override bool MustOpen(ReportItem part)
		{
			int[] partPath = part.Path;

			return partPath.Length > this.Path.Length
				&& Enumerable.Range(0, this.Path.Length).All(i => partPath[i] == this.Path[i]);
		}

		protected override bool MustClose(ReportItem part)
		{
			int[] partPath = part.Path;

			return this.ScopeChanged(part) || Enumerable.Range(0, this.Path.Length).Any(i => partPath[i] != this.Path[i]);
		}

		protected override void Open(ReportItem part, bool lastPart)
		{
			this.Paginators.Add(new TableScopePaginator(part, this.Host, lastPart));
		}

		protected override void Close()
		{
			// Only the scope pops the host's step stack; a step just stops building.
			this.BuildState = PaginatorBuildState.Built;
		}

		protected override List<ReportItem> BuildResult(out double totalHeight)
		{
			this.TransportRowSpanedCells();
			this.DynamicCellMerging();
			return base.BuildResult(out totalHeight);
		}
		#endregion

		#region dynamic cell merge methods

		private int[] GetColumnsToMerge(TableRecord record)
		{
			Infragistics.Reports.Table table = record.RelatedTableRow.Table;
			return table.Columns
						.Where(c => c.MergeLevel == this.Depth)
						.Select(c => c.ColumnNumber)
						.ToArray();
		}

		private void DynamicCellMerging()
		{
			TableRecord[] records = this.Buffer.OfType<TableRecord>().ToArray();

			if (records.Length > 1 && this.ColumnsToMerge.Any())
			{
				for (int i = 1; i < records.Length; i++)
				{
					// The highest columns go first, so removing one field does not shift the index
					// of the next, since column numbers are used directly as field indexes. E.g.
					// three 20px records merging column 1: the first record's cell gains RowSpan 2
					// and 40px.
					foreach (int column in this.ColumnsToMerge.OrderByDescending(c => c))
					{
						records[0].Fields[column].RowSpan++;
						records[0].Fields[column].HeightInPx += records[i].HeightInPx;
						records[0].Fields[column].Item.HeightInPx += records[i].HeightInPx;

						records[i].Fields.RemoveAt(column);
					}
				}
			}
		}
		#endregion
	}
}
