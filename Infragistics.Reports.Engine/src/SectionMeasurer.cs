/*
 * Measures the child items of a section and then lays them out again, but only when the section
 * needs measuring or is split or a continuation. Each child's measurer comes from the host. The
 * displacement manager then moves each child's top and finally fits the container's height.
 * Children are measured either in parallel or one at a time, depending on the host configuration.
 * The result is true only when a child measurer on the one-at-a-time path returns true.
 */
using System.Threading.Tasks;

namespace Infragistics.Reports.Engine
{
	using Infragistics.Reports.Instance;

	internal class SectionMeasurer : IReportItemMeasurer
	{
		internal SectionMeasurer( Section section, IControlMeasurerHost host ) 
		{
			this.Section = section;
			this.Host = host;
		}

		/// <summary>
		/// Must be assigned before MeasureAndRelayout runs with measuring needed, because it is
		/// used there without a null check.
		/// </summary>
		public IDisplacementManager Displacer { get; set; }

		public bool MeasureAndRelayout()
		{
			bool requiresSecondPass = false;
			if ( this.Section.MeasuringRequired || this.Section.SplittedItem || this.Section.Continuation )
			{
				// Measure items
				if ( this.Host.Configuration.UseTplForParallelTextMesuring )
				{
					// All children are measured at once. Tops are adjusted in the separate loop
					// below, so AdjustControlTop runs only after every measurement has finished.
					Parallel.ForEach( this.Section.Items, controlToMeasure =>
					{
						this.Host.GetMeasurerFor( controlToMeasure ).MeasureAndRelayout();
					} );

					// Relayout items
					foreach ( var item in this.Section.Items )
						( this.Displacer ).AdjustControlTop( item );
				}
				else
				{
					foreach ( var item in this.Section.Items )
					{
						var measurer = this.Host.GetMeasurerFor( item );
						// The |= keeps the flag true once any child has asked for a second pass.
						requiresSecondPass |= measurer.MeasureAndRelayout();
						this.Displacer.AdjustControlTop( item );
					}
				}

				( this.Displacer ).AdjustContainerHeight();
			}

			return requiresSecondPass;
		}

		/// <summary>
		/// The attribute ties this factory to Section items.
		/// </summary>
		[ControlMeasurerFactory( typeof( Section ) )]
		public static IReportItemMeasurer SectionMeasurerFactory( ReportItem item, IControlMeasurerHost host )
		{
			return new SectionMeasurer( (Section)item, host );
		}

		#region Properties ////////////////////////////////////////////////////////////////////	

		private Section Section { get; set; }

		private IControlMeasurerHost Host { get; set; }

		#endregion // Properties
	}
}
