/*
 * Processes an iterating section scope by driving the base class cursors in a fixed order. Summary
 * headers and footers come first, then top content, then each data row's headers, footers and
 * details, then bottom content, and the data cursor is closed last. Every loop stops early once
 * Canceled is set. The cursors receive the step actions, and the method itself returns null
 * instead of an instance item.
 */
namespace Infragistics.Reports.Engine
{
	using Infragistics.Reports.Instance;
	using System.Windows;

	internal class SectionIteratorProcessor : DataScopeProcessor
	{
		internal SectionIteratorProcessor( SectionScope element, IControlProcessorHost host )
			: base( element, host )
		{

		}

		public override ReportItem ProcessItem( Rectangle boundaries )
		{
			this.DataCursor.Open( OpenAction );

			// Headers and footers for DataRegions.

			// Headers for iteration
			while( SummaryHeadersCursor.HasMore && !Canceled )
			{
				SummaryHeadersCursor.Next( AvailableSpace, HeaderStepAction );
			}

			// Footers for iteration.
			while( SummaryFootersCursor.HasMore && !Canceled )
			{
				SummaryFootersCursor.Next( AvailableSpace, FooterStepAction );
			}

			while( TopContentCursor.HasMore && !Canceled )
			{
				TopContentCursor.Next( AvailableSpace, StepAction );
			}

			// Headers and footers for iteration.
			while( this.DataCursor.HasMore && !Canceled )
			{
				this.DataCursor.Do( ItemAction );

				while( ContentHeadersCursor.HasMore && !Canceled )
				{
					ContentHeadersCursor.Next( AvailableSpace, HeaderStepAction );
				}

				while( ContentFootersCursor.HasMore && !Canceled )
				{
					ContentFootersCursor.Next( AvailableSpace, FooterStepAction );
				}

				while( ContentDetailsCursor.HasMore && !Canceled )
				{
					ContentDetailsCursor.Next( AvailableSpace, StepAction );
				}

				if( !Canceled )
				{
					// After the data cursor advances, the three content cursors are restarted so
					// the next row replays its headers, footers and details from the start.
					this.DataCursor.Next( NextAction );
					ContentHeadersCursor.Restart();
					ContentFootersCursor.Restart();
					ContentDetailsCursor.Restart();
				}
			}

			// Called after the row loop and before bottom content, including when cancellation
			// ended the loop.
			EnumerationFinished();

			while( this.BottomContentCursor.HasMore && !Canceled )
			{
				BottomContentCursor.Next( AvailableSpace, StepAction );
			}

			this.DataCursor.Close( CloseAction );

			this.ProcessingStatus = ProcessingStatus.Finished;
			return null;
		}

		/// <summary>
		/// Group iterators and plain iterators both map to this same processor.
		/// </summary>
		[ControlProcessorFactoryAttribute( typeof( SectionGroupIterator ) )]
		internal static IReportItemProcessor GroupIteratorProcessorFactory( Infragistics.Reports.ReportItem item, IControlProcessorHost host )
		{
			return new SectionIteratorProcessor( (Infragistics.Reports.SectionScope) item, host );
		}

		[ControlProcessorFactoryAttribute( typeof( SectionIterator ) )]
		internal static IReportItemProcessor IteratorProcessorFactory( Infragistics.Reports.ReportItem item, IControlProcessorHost host )
		{
			return new SectionIteratorProcessor( (Infragistics.Reports.SectionScope) item, host );
		}
	}
}
