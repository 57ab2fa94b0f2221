/*
 * Turns an image definition into an instance image placed at the given boundaries, then moves its
 * picture data out of the instance once bindings are resolved. On server processing, bytes or a
 * rooted file path are mapped to a report storage URL. Otherwise, when local storage is allowed,
 * bytes are saved to a file. In both cases the instance keeps only the new URL, with its bytes
 * cleared and its name emptied. The host must also implement IServiceModelFacade, because
 * configuration and the resources manager are read from it by cast.
 */
namespace Infragistics.Reports.Engine
{
	using System;
	using System.IO;
	using System.Windows;

	/// <summary>
	/// A class used to process <see cref="Infragistics.Reports.Image"/>.
	/// </summary>
	internal class ImageProcessor : IReportItemProcessor
	{
		#region Constructors
		internal ImageProcessor( Infragistics.Reports.Image image, IControlProcessorHost host )
		{
			this.Image = image;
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

		public ReportItem ReportItemDefinition
		{
			get
			{
				return this.Image;
			}
		}

		#endregion // Properties

		#region Methods

		#region IReportItemProcessor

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

		[ControlProcessorFactoryAttribute(typeof(Infragistics.Reports.Image))]
		internal static IReportItemProcessor ImageProcessorFactory( ReportItem item, IControlProcessorHost host )
		{
			return new ImageProcessor( (Infragistics.Reports.Image) item, host );
		}

		#endregion // Methods

		#region Fields

		#endregion // Fields

		#region Private - Properties and methods

		private Infragistics.Reports.Image Image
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
				var iImageWith = this.Image.Width;
				// A width of NaN or 0 counts as unset, so the image fills the available width; the
				// height below follows the same rule.
				var instanceImageWidth = ( !double.IsNaN( iImageWith.Value ) && ( iImageWith.Value != 0.0 ) ) ? this.Image.Width.InPixels : boundaries.Width;

				var iImageHeight = this.Image.Height;
				var instanceImageHeight = ( !double.IsNaN( iImageHeight.Value ) && ( iImageHeight.Value != 0.0 ) ) ? this.Image.Height.InPixels : boundaries.Height;

				Infragistics.Reports.Instance.Image processedImage = new Infragistics.Reports.Instance.Image(this.Image)
				{
					PositionXInPx = boundaries.Left,
					PositionYInPx = boundaries.Top,
					HeightInPx = instanceImageHeight,
					WidthInPx = instanceImageWidth,
				};

				// Bindings are resolved before the storage checks, so bound bytes or URLs are the
				// ones that get mapped or saved.
				this.Host.ResolveBindings( processedImage );

				// The two branches exclude each other: mapping needs server processing, and local
				// storage needs its absence.
				if( this.ImageMappingRequired( processedImage ) )
				{
					processedImage.ImageUrl = this.SaveImageInReportStorage( processedImage.ImageBytes, processedImage.ImageUrl );
					processedImage.ImageBytes = null;
					processedImage.ImageName = string.Empty;
				}
				else if( this.CanUseFromLocalStorage( processedImage ) )
				{
					processedImage.ImageUrl = this.SaveImageInLocalStorage( processedImage.ImageBytes );
					processedImage.ImageBytes = null;
					processedImage.ImageName = string.Empty;
				}

				this.ProcessingStatus = ProcessingStatus.Finished;
				return processedImage;
			}
			catch( Exception e )
			{
				// Every exception, including those from the host or the resources manager, is
				// wrapped in an InternalProcessorException.
				throw new InternalProcessorException( SR.ImageProcessingErrorMsg, e );
			}
		}

		private bool ImageMappingRequired( Infragistics.Reports.Instance.Image image )
		{
			// For example "C:\images\a.png" is rooted and gets mapped. "/images/a.png" starts with
			// a slash and is left as is, and so is a relative path such as "a.png".
			return this.IsServerProcessing && ( ( image.ImageBytes != null && image.ImageBytes.Length > 0 )
				|| ( !string.IsNullOrEmpty( image.ImageUrl ) && Path.IsPathRooted( image.ImageUrl ) && !image.ImageUrl.StartsWith( "/", StringComparison.Ordinal ) ) );
		}

		private bool CanUseFromLocalStorage( Infragistics.Reports.Instance.Image image )
		{
			// Needs non-empty bytes; a URL alone is never stored locally.
			return !this.IsServerProcessing && image.ImageBytes != null && image.ImageBytes.Length > 0 && this.ResourcesManager.CanUseLocalStorage;
		}

		private string SaveImageInReportStorage( byte[] imageBytes, string imageUrl )
		{
			// Bytes take precedence, and the URL is mapped only when no bytes are present.
			if( imageBytes != null && imageBytes.Length > 0 )
			{
				return this.ResourcesManager.MappedUrlFromResource( imageBytes, "image", false );
			}

			return this.ResourcesManager.MappedUrlFromFile( imageUrl, "image", false );
		}

		private string SaveImageInLocalStorage( byte[] imageBytes )
		{
			return this.ResourcesManager.SaveResourceToFile( imageBytes );
		}

		private IServiceModelConfiguration Configuration
		{
			get
			{
				// The cast throws InvalidCastException if the host does not implement
				// IServiceModelFacade.
				return ( (IServiceModelFacade)this.Host ).Configuration;
			}
		}

		private bool IsServerProcessing
		{
			get
			{
				return this.Configuration.IsServerProcessing;
			}
		}

		private IMappedResourcesManager ResourcesManager
		{
			get
			{
				return ( (IServiceModelFacade)this.Host ).ResourcesManager;
			}
		}

		#endregion // IReportItemProcessor
	}
}
