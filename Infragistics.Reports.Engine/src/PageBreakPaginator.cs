namespace Infragistics.Reports.Engine
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Infragistics.Reports.Instance;

	/// <summary>
	/// A page break has no height and contributes no items to a page body. It only reports a split
	/// state.
	/// </summary>
	internal class PageBreakPaginator : IReportItemPaginator
	{
		#region Constructors
		internal PageBreakPaginator( ReportItem item, IControlPaginatorHost host )
		{
			DataContract.NotNull( item, "item" );
			DataContract.NotNull( host, "host" );

			this.Item = item;
			// Nothing needs building, so the paginator is finished from the start. The host is
			// only checked for null.
			this.BuildState = PaginatorBuildState.Finished;
		}
		#endregion // Constructors

		#region Properties
		#endregion // Properties

		#region Methods
		#region Static
		[ControlPaginatorFactoryAttribute(typeof(PageBreak))]
		public static IReportItemPaginator PageBreakPaginatorFactory( ReportItem item, IControlPaginatorHost host )
		{
			return new PageBreakPaginator( (PageBreak) item, host );
		}

		#endregion // Static
		#endregion // Methods

		#region IReportItemPaginator

		#region Properties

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

		public double Height
		{
			get
			{
				return 0.0;
			}
		}

		public bool BreakBefore
		{
			get
			{
				return false;
			}
		}

		public bool BreakAfter
		{
			get
			{
				return false;
			}
		}

		#endregion // Properties

		#region Methods

		public bool AppendPart( ReportItem part, bool lastPart )
		{
			// This is never called.
			throw new NotSupportedException();
		}

		public IEnumerable<ReportItem> Split( double currentAvailableHeight, double maximumAvailableHeight, out double totalHeight )
		{
			totalHeight = 0.0;

			// A break at or near the top of a page (below 1 pixel) reports an empty container, so
			// no extra page is added.
			if( this.Item.PositionYInPx < 1 )
			{
				// We are adding a PageBreak on position 0 or less.
				// This prevents additional page from being appended in the XamReportViewer.
				this.SplitState = PaginatorSplitState.EmptyContainer;
			}
			else if( this.Item.PositionYInPx < currentAvailableHeight )
			{
				// This PageBreak is to be added on first Split call.
				this.SplitState = PaginatorSplitState.PartFit;
			}

			// We do not want to return this as part of the PageBody.
			return Enumerable.Empty<ReportItem>();
		}

		/// <summary>
		/// Displacement moves the break's position, which Split then compares against the available
		/// height.
		/// </summary>
		public void DisplaceBy( double displacement )
		{
			this.Item.PositionYInPx += displacement;
		}

		#endregion // Methods
		#endregion // IReportItemPaginator
	}
}
