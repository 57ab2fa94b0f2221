/*
 * Paginates one step of a section scope at the host's current pagination depth. It holds a path
 * prefix and opens a child scope paginator for each part beneath it.
 */
namespace Infragistics.Reports.Engine
{
    using System;
    using System.Globalization;
    using System.Linq;

    using Infragistics.Reports.Instance;

	internal sealed class SectionStepPaginator : SectionScopePaginatorBase
	{
		internal SectionStepPaginator( ReportItem part, IControlPaginatorHost host, bool lastPart )
		{
			this.Host = host;
			// Registers the step with the host using the part's path element at pagination depth
			// minus one; the returned path becomes this step's prefix.
			this.Path = this.Host.SetPaginationStep( part.Path[ this.Host.PaginationDepth - 1 ] );
			this.AppendPart( part, lastPart );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0}Step {1} H: {2} F: {3}\n{4}",
				new string( '\t', this.Depth - 1 ), string.Join( ".", this.Path ), this.Headers.Count, this.Footers.Count,
				string.Join( "\n", this.Paginators.OfType<ComposedPaginatorBase>() ) );
		}

		protected override bool MustOpen( ReportItem part )
		{
			var partPath = part.Path;
			// With Path [1, 2], a part at [1, 2, 0] opens a child, while a part at [1, 3] closes
			// the step in MustClose.
			return partPath.Length > this.Path.Length && Enumerable.Range( 0, this.Path.Length ).All( i => partPath[i] == this.Path[i] );
		}

		protected override bool MustClose( ReportItem part )
		{
			var partPath = part.Path;
			return ScopeChanged( part ) || Enumerable.Range( 0, this.Path.Length ).Any( i => partPath[i] != this.Path[i] );
		}

		protected override void Open( ReportItem part, bool lastPart )
		{
			this.Paginators.Add( new SectionScopePaginator( part, this.Host, lastPart ) );
		}

		protected override void Close()
		{
			this.BuildState = PaginatorBuildState.Finished;
		}
	}
}
