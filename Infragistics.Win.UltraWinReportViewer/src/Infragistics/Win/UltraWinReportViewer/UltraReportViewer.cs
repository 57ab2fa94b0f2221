namespace Infragistics.Win.UltraWinReportViewer
{
	#region PageOrientation

	/// <summary>
	/// Specifies the orientation of a page.
	/// </summary>
	public enum PageOrientation
	{
		/// <summary>
		/// Portrait orientation.
		/// </summary>
		Portrait = 0,

		/// <summary>
		/// Landscape orientation.
		/// </summary>
		Landscape = 1,
	}

	#endregion //PageOrientation

	#region ProcessingMode

	/// <summary>
	/// Specifies where a report is processed.
	/// </summary>
	internal enum ProcessingMode
	{
		/// <summary>
		/// The report is processed locally.
		/// </summary>
		Local = 0,

		/// <summary>
		/// The report is processed on a server.
		/// </summary>
		Server = 1,
	}

	#endregion //ProcessingMode
}
