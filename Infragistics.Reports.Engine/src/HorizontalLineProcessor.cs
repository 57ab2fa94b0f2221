namespace Infragistics.Reports.Engine
{
	using System;
	using System.Windows;

	using Infragistics.Reports.Instance;

    using HorizontalLine = Infragistics.Reports.HorizontalLine;

	/// <summary>
	/// A class that processes <see cref="Infragistics.Reports.HorizontalLine"/>.
	/// </summary>
	internal class HorizontalLineProcessor : IReportItemProcessor
	{
		#region Constructors
		internal HorizontalLineProcessor( HorizontalLine line, IControlProcessorHost host )
		{
            this.Line = line;
			this.Host = host;
			this.ProcessingStatus = ProcessingStatus.None;
		}
		#endregion // Constructors

		#region Properties

		public ProcessingStatus ProcessingStatus
		{
			get;
			private set;
		}

		public Infragistics.Reports.ReportItem ReportItemDefinition
		{
			get
			{
                return this.Line;
			}
		}

		#endregion // Properties

		#region Methods

		#region IReportItemProcessor

		/// <summary>
		/// Processed item that acts as a runtime/instance representative of the definition item.
		/// </summary>
		/// <param name="boundaries">y - available start of space for the processed item; x - available left for the processed item; width - available right for for the processed item; height - available for the item</param>
		/// <returns>Processed item</returns>
		/// <remarks>
		/// <para class="body">
		/// <b>Notes for Inheritors: </b> Throws <see cref="InternalProcessorException"/>.
		/// </para>
		/// </remarks>
		public Infragistics.Reports.Instance.ReportItem ProcessItem( Rectangle boundaries )
		{
			DataContract.NotNull( boundaries, "boundaries" );

			try
			{
                var processedLine = new Infragistics.Reports.Instance.HorizontalLine(this.Line)
                {
					PositionXInPx = boundaries.Left,
					PositionYInPx = boundaries.Top,
                    WidthInPx = (!double.IsNaN(this.Line.Width.Value)) ?
                    this.Line.Width.InPixels : boundaries.Width,
                    HeightInPx = this.Line.LineThickness.InPixels
				};

				this.Host.ResolveBindings( processedLine );

				this.ProcessingStatus = ProcessingStatus.Finished;
				return processedLine;
			}
			catch( InternalEngineException )
			{
				throw;
			}
			catch( Exception e )
			{
				throw new InternalProcessorException( SR.ReportItemProcessorErrorMsg( ReportItemDefinition ), e );
			}
		}

		public void Cancel()
		{
			this.Host.Cancel();
		}

		public void Restart()
		{
			DataContract.Precondition( () => this.ProcessingStatus == ProcessingStatus.None || this.ProcessingStatus == ProcessingStatus.Finished, SR.CannotRestartUnfinishedProccessingcursor );
			this.ProcessingStatus = ProcessingStatus.None;
		}

		#endregion // IReportItemProcessor

		[ControlProcessorFactoryAttribute(typeof(HorizontalLine))]
        internal static IReportItemProcessor LineProcessorFactory(Infragistics.Reports.ReportItem item, IControlProcessorHost host)
		{
            return new HorizontalLineProcessor((HorizontalLine)item, host);
		}

		#endregion // Methods

		#region Fields

		#endregion // Fields

		#region Private - Properties and methods

		private HorizontalLine Line
		{
			get;
			set;
		}

		private IControlProcessorHost Host
		{
			get;
			set;
		}

		#endregion // Private - Properties and methods
	}
}
