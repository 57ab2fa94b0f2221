/*
 * Groups table records into nested scopes and steps. AppendPart passes each record to the last
 * child while that child is building. A child that closes returns false, and the parent then
 * compares the record's path with its own to close itself, open a child, or keep the record as a
 * header, footer or row paginator. TableScopePaginator pushes a level on the host's step stack
 * when created and pops it on Close. Each built chunk gets cloned headers and footers, and
 * row-spanning cells that cross its end are carried into the next chunk.
 */
namespace Infragistics.Reports.Engine
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using Infragistics.Reports.Instance;

	/// <summary>
	/// Base Paginator used for Report Table scopes
	/// </summary>
	internal abstract class TableScopePaginatorBase : ComposedPaginatorBase
	{
		#region Constructors

		protected TableScopePaginatorBase()
		{	
		}

		#endregion

		#region Fields
		
		protected readonly List<TableRecord> Headers = new List<TableRecord>();
		protected readonly List<TableRecord> Footers = new List<TableRecord>();

	    /// <summary>
	    /// Cell fragments cut at the end of one chunk, waiting to be inserted into the first record
	    /// of the next chunk.
	    /// </summary>
	    protected readonly List<TableRecordField> TransportedFields = new List<TableRecordField>();

	    #endregion

		#region Properties

		protected ModelItem Scope { get; set; }

		#endregion

		#region Methods

		#region Specific abstract methods

		protected abstract bool MustOpen(ReportItem part);
		protected abstract bool MustClose(ReportItem part);
		protected abstract void Open(ReportItem part, bool lastPart);
		protected abstract void Close();

		#endregion

		#region IReportItemPaginator members

		public override double Height
		{
			get
			{
				return base.Height
					    + this.Headers.Sum(h => h.HeightInPx)
					    + this.Footers.Sum(f => f.HeightInPx);
			}
		}

		/// <summary>
		/// A false return means the record closed this paginator and was not kept. A part that is
		/// not a TableRecord makes the cast throw.
		/// </summary>
		public override bool AppendPart(ReportItem part, bool lastPart)
		{
			DataContract.NotNull(part, "part");
			TableRecord record = (TableRecord)part;

			if (lastPart)
				this.BuildState = PaginatorBuildState.Built;

			if (this.LastPaginator != null && this.LastPaginator.BuildState == PaginatorBuildState.Building)
			{
				if (this.LastPaginator.AppendPart(part, lastPart))
					return true; 
			}

			// Close scope if needed
			if (this.MustClose(part))
			{
				this.Close();
				return false;
			}

			// Open scope if needed
			if (this.MustOpen(part))
			{
				this.Open(part, lastPart);
				return true;
			}

			// Append headers and footers
			if (part.IsHeader)
			{
				this.Headers.Add(record);
				this.HeadersHeight += part.HeightInPx;
				return true;
			}

			if (part.IsFooter)
			{
				this.Footers.Add(record);
				this.FootersHeight += part.HeightInPx;
				return true;
			}

			this.Paginators.Add(this.Host.GetPaginatorFor(part));

			return true;
		}

		#endregion

		#region build

		protected override List<ReportItem> BuildResult(out double totalHeight)
		{
			// Headers and footers are cloned, so the originals repeat in each chunk; e.g. 300px of
			// rows, 20px of headers and 10px of footers total 330px.
			List<ReportItem> result = this.Buffer;
			result.InsertRange(0, this.Headers.Select(header => this.Host.Clone(header)));
			result.AddRange(this.Footers.Select(footer => this.Host.Clone(footer)));

			totalHeight = this.BufferHeight + this.HeadersHeight + this.FootersHeight;

			this.Buffer = null;
			this.BufferHeight = 0;

			return result;
		}

		/// <summary>
		/// For each record, frontier counts the rows left in the chunk, and a cell spanning more
		/// rows is cut to their height while a clone keeps the rest. E.g. three 20px rows and a
		/// 95px cell at index 1 with RowSpan 4 and offset 2: the cell becomes 36px over 2 rows and
		/// the fragment 59px over 2 rows.
		/// </summary>
		protected void TransportRowSpanedCells()
		{
			TableRecord[] records = this.Buffer.OfType<TableRecord>().ToArray();

			if (records.Any())
			{
				// add new cell in next row
				foreach (var fieldToTransport in this.TransportedFields)
				{
					TableRecordField[] fieldsInNextRecord = records[0].Fields.ToArray();
					// Inserting after all fields of lower columns keeps the record in column
					// order.
					int index = fieldsInNextRecord.TakeWhile(field => field.Column < fieldToTransport.Column).Count();

					records[0].Fields.Insert(index, fieldToTransport);
				}
				this.TransportedFields.Clear();

				for (int	
						currentRecordIndex = 0; 
						currentRecordIndex < records.Length;
						currentRecordIndex++)
				{
					int frontier = records.Length - currentRecordIndex;
					var affectedRecordIndexes = Enumerable.Range(currentRecordIndex, frontier);
					double heightToDevideInto = affectedRecordIndexes.Select(j => records[j].HeightInPx).Sum();

					// Fragments just inserted into the first record are checked too, so a cell
					// longer than one chunk is cut again.
					foreach (var field in records[currentRecordIndex].Fields.Where((field) => field.RowSpan > frontier))
					{
						TableRecordField fieldFragment = (TableRecordField)this.Host.Clone(field);

						double cellHeight = heightToDevideInto - 2 * field.PositionYInPx;
						double topBlankHeight = field.HeightInPx - cellHeight;
						int restOfSpaningCells = field.RowSpan - frontier;

						field.RowSpan = frontier;
						field.HeightInPx = field.Item.HeightInPx = cellHeight;

						fieldFragment.RowSpan = restOfSpaningCells;
						fieldFragment.HeightInPx = fieldFragment.Item.HeightInPx = topBlankHeight;
							
						this.TransportedFields.Add(fieldFragment);
					}
				}
			}
		}

		#endregion helpers

		#region checks

		/// <summary>
		/// Walks up from the row's parent by as many levels as the record's path is deeper,
		/// reaching the model item at this level; the first call fixes Scope. A shorter path always
		/// counts as a change.
		/// </summary>
		protected bool ScopeChanged(ReportItem part)
		{
			int[] path = part.Path;
			if (path.Length < this.Path.Length)
				return true;

			ModelItem currentScope = ((TableRecord)part).RelatedTableRow.Parent;
			for (int i = 0; i < path.Length - this.Path.Length; i++)
			{
				currentScope = currentScope.Parent;
			}

			if (this.Scope == null)
				this.Scope = currentScope;

			return currentScope != this.Scope;
		}

		#endregion

		#endregion
	}

	internal sealed class TableScopePaginator : TableScopePaginatorBase
	{
		internal TableScopePaginator(ReportItem part, IControlPaginatorHost host, bool lastPart)
		{
			this.Host = host;
			this.Path = this.Host.OpenPaginationScope();
			this.AppendPart(part, lastPart);
		}

		#region Misc.

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}Scope {1} H: {2} F: {3}\n{4}",
				new string('\t', this.Depth - 1), string.Join(".", this.Path), this.Headers.Count, this.Footers.Count, string.Join("\n", Paginators.OfType<ComposedPaginatorBase>()));
		}

		#endregion

		#region Overrides

		/// <summary>
		/// E.g. Path [2, 0] opens a step for record path [2, 1].
		/// </summary>
		protected override bool MustOpen(ReportItem part)
		{
			int[] partPath = part.Path;

			return partPath.Length >= this.Path.Length 
				&& Enumerable.Range(0, this.Path.Length - 1).All(i => partPath[i] == this.Path[i])
				&& partPath[this.Path.Length - 1] > 0;
		}

		protected override bool MustClose(ReportItem part)
		{
			int[] partPath = part.Path;

			// ScopeChanged is checked first and returns true for shorter paths, which keeps the
			// index check inside the record's path.
			return this.ScopeChanged(part) 
				|| Enumerable.Range(0, this.Path.Length - 1).Any(i => partPath[i] != this.Path[i]);
		}

		protected override void Open(ReportItem part, bool lastPart)
		{
			this.Paginators.Add(new TableStepPaginator(part, this.Host, lastPart));
		}

		protected override void Close()
		{
			this.Host.ClosePaginationScope();
			this.BuildState = PaginatorBuildState.Built;
		}
		#endregion

		protected override List<ReportItem> BuildResult(out double totalHeight)
		{
			// Cells are cut before the headers and footers are added.
			this.TransportRowSpanedCells();
			return base.BuildResult(out totalHeight);
		}
	}
}
