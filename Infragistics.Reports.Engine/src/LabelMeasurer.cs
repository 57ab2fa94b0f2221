/*
 * Grows a label's height to fit its text when the definition allows growth, and never shrinks it.
 * The host measures the text with the label's font settings at the width left inside padding and
 * borders.
 */
namespace Infragistics.Reports.Engine
{
	using Infragistics.Reports.Instance;
    using System.Linq;

	internal class LabelMeasurer : IReportItemMeasurer
	{
		#region Constructors
		internal LabelMeasurer( Label label, IControlMeasurerHost host )
		{
			this.Label = label;
			this.Host = host;
		}
		#endregion // Constructors

		#region Properties
		#endregion // Properties

		#region Methods
		#region Static
		[ControlMeasurerFactoryAttribute(typeof(Label))]
		public static IReportItemMeasurer LabelMeasurerFactory( ReportItem item, IControlMeasurerHost host )
		{
			return new LabelMeasurer( (Label) item, host );
		}

		#endregion // Static
		#endregion // Methods

		#region IReportItemMeasurer

		#region Properties

		public IDisplacementManager Displacer
		{
			get;
			set;
		}

		#endregion // Properties

		#region Methods

		public bool MeasureAndRelayout()
		{
			Infragistics.Reports.Label labelDef = this.Label.RelatedLabel;
			if( labelDef.CanGrow )
			{
				// For a 100 px label with 5 px padding and 1 px borders on each side, 100 - 5 - 5
				// - 1 - 1 = 88 px remain for text.
				double availableWidth = this.Label.WidthInPx - this.Label.Padding.Left.InPixels - this.Label.Padding.Right.InPixels - this.Label.BorderThickness.Left.InPixels - this.Label.BorderThickness.Right.InPixels;
				string fontFamily = this.Label.FontFamily;
				double fontSize = this.Label.FontSize.InPoints;
				bool bold = this.Label.FontWeight == FontWeight.Bold;
				bool italic = this.Label.FontStyle == FontStyle.Italic;
				bool underline = this.Label.TextDecoration == TextDecoration.Underline;
				// Widths of 1 px or less skip measuring and leave the height unchanged.
				if( availableWidth > 1.0 )
				{
					string text = this.Label.Text;
					// A trailing newline gets a '.' appended, so the empty last line has content
					// and counts in the measured height.
					if (text.LastOrDefault() == '\n')
						text += '.';
					var required = this.Host.GetHeight( text, fontFamily, fontSize, bold, italic, underline, availableWidth );
					required += this.Label.Padding.Top.InPixels;
					required += this.Label.Padding.Bottom.InPixels;
					required += this.Label.BorderThickness.Top.InPixels;
					required += this.Label.BorderThickness.Bottom.InPixels;
					// Returns true only when the height was increased, so the result tells whether
					// the layout changed.
					if( required > this.Label.HeightInPx )
					{
						this.Label.HeightInPx = required;
						return true;
					}
				}
			}

			return false;
		}
		#endregion // Methods

		#endregion // IReportItemMeasurer

		#region Fields
		#endregion // Fields

		#region Private - Properties and methods
		private Label Label
		{
			get;
			set;
		}

		private IControlMeasurerHost Host
		{
			get;
			set;
		}

		#endregion // Private - Properties and methods
	}
}
