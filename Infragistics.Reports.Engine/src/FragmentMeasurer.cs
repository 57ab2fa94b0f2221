/*
 * Lays a fragment's sections out top to bottom. Each section is measured with the fragment's own
 * displacement manager and then placed at the running total of the heights before it. The fragment
 * takes the sum as its height.
 */
namespace Infragistics.Reports.Engine
{
	using System.Windows;
	using System.Linq;

	using Infragistics.Reports.Instance;

	internal class FragmentMeasurer : IReportItemMeasurer
	{
		internal FragmentMeasurer( Fragment fragment, IControlMeasurerHost host )
		{
			this.Fragment = fragment;
			this.Host = host;
			this.Displacer = new DisplacementManagerForMeasuring();
		}

		[ControlMeasurerFactoryAttribute(typeof(Fragment))]
		public static IReportItemMeasurer FragmentMeasurerFactory( ReportItem item, IControlMeasurerHost host)
		{
			return new FragmentMeasurer( (Fragment) item, host );
		}

		public IDisplacementManager Displacer
		{
			get;
			set;
		}

		public bool MeasureAndRelayout()
		{
			double y = 0;
			foreach( var section in Fragment.Items.OfType<Section>() )
			{
				this.Displacer.NotifyNewInstanceToMeasure( section );
				var measurer = this.Host.GetMeasurerFor( section );
				measurer.Displacer = this.Displacer;
				measurer.MeasureAndRelayout();
				section.PositionYInPx = y;
				y += section.HeightInPx;
				LastProcessedSection = section;
			}

			if( LastProcessedSection != null )
			{
				Fragment.HeightInPx = y;
				// With section heights 40 and 60, the sections sit at 0 and 40 and the fragment
				// height is 100. The safe height is 40 plus the last section's safe height.
				Fragment.SafeHeight = LastProcessedSection.PositionYInPx + LastProcessedSection.SafeHeight;
			}

			return false;
		}

		private Fragment Fragment
		{
			get;
			set;
		}

		private IControlMeasurerHost Host
		{
			get;
			set;
		}

		private Section LastProcessedSection
		{
			get;
			set;
		}
	}
}
