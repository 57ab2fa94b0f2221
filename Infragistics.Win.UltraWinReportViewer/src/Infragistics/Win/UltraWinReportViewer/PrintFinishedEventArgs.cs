using System;

namespace Infragistics.Win.UltraWinReportViewer
{
	#region PrintFinishedEventArgs

	/// <summary>
	/// Event arguments used when <see cref="UltraReportViewer.PrintFinished"/> notifier is invoked.
	/// </summary>
	public class PrintFinishedEventArgs : EventArgs
	{
		#region Constructor
		/// <summary>
		/// Only an error is recorded, so Canceled stays false; a failed job is never also reported
		/// as canceled.
		/// </summary>
		internal PrintFinishedEventArgs( Exception error )
		{
			this.Error = error;
		}

		/// <summary>
		/// Error stays null on this path, letting handlers tell cancellation from failure by
		/// checking Error first.
		/// </summary>
		internal PrintFinishedEventArgs( bool canceled )
		{
			this.Canceled = canceled;
		}
		#endregion //Constructor

		#region Properties

		/// <summary>
		/// Gets the error, if the print failed with an exception.
		/// </summary>
		/// <seealso cref="PrintFinishedEventArgs.Canceled"/>
		public Exception Error
		{
			get;
			private set;
		}

		/// <summary>
		/// Returns true if the print job was canceled.
		/// </summary>
		public bool Canceled
		{
			get;
			private set;
		}

		#endregion //Properties
	}

	#endregion //PrintFinishedEventArgs
}
