namespace Infragistics.Reports.Engine
{
	using Infragistics.Reports.Instance;
	using System;
	using System.Windows;

	/// <summary>
	/// A class that processes <see cref="Infragistics.Reports.Label"/>.
	/// </summary>
	internal class LabelProcessor : IReportItemProcessor
	{
		#region Constructors
		internal LabelProcessor( Infragistics.Reports.Label label, IControlProcessorHost host )
		{
			this.Label = label;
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
				return this.Label;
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
				Infragistics.Reports.Instance.Label processedLabel = new Infragistics.Reports.Instance.Label( this.Label )
				{
					PositionXInPx = boundaries.Left,
					PositionYInPx = boundaries.Top,
					WidthInPx = ( !double.IsNaN( this.Label.Width.Value ) && ( this.Label.Width.Value != 0.0 ) ) ? this.Label.Width.InPixels : boundaries.Width,
					HeightInPx = ( !double.IsNaN( this.Label.Height.Value ) && ( this.Label.Height.Value != 0.0 ) ) ? this.Label.Height.InPixels : boundaries.Height
				};

				// The text is set before bindings are resolved, so a binding can replace it.
				processedLabel.Text = this.Label.Text;

				this.Host.ResolveBindings( processedLabel );

				this.ProcessingStatus = ProcessingStatus.Finished;
				return processedLabel;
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

		[ControlProcessorFactoryAttribute(typeof(Infragistics.Reports.Label))]
		internal static IReportItemProcessor LabelProcessorFactory( Infragistics.Reports.ReportItem item, IControlProcessorHost host )
		{
			return new LabelProcessor( ( Infragistics.Reports.Label) item, host );
		}

		#endregion // Methods

		#region Fields

		#endregion // Fields

		#region Private - Properties and methods

		private Infragistics.Reports.Label Label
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
