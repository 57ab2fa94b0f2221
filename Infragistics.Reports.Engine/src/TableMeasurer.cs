using System;
using System.Linq;

using Infragistics.Reports.Instance;

namespace Infragistics.Reports.Engine
{
	/// <summary>
	/// TableMeasurer is responsible for measuring instance tables.
	/// </summary>
	internal class TableMeasurer : IReportItemMeasurer
	{
		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="TableMeasurer"/> class.
		/// </summary>
		/// <param name="table">An instance of the table for which a measurer is created.</param>
		/// <param name="host">An instance of an object which is responsible for the lifetime and management of the measurer.</param>
		internal TableMeasurer(Infragistics.Reports.Instance.Table table, IControlMeasurerHost host)
		{
			Table     = table;
			Host      = host;
			GridLinesThickness = this.Table.GridLinesThickness.InPixels;
			HalfGridLinesThickness = GridLinesThickness / 2;
		}

		#endregion // Construction

		#region IReportItemMeasurer interface implementation
		/// <summary>
		/// Gets or sets the object which is responsible for adjusting the positions of
		/// report items according to the dispalcement caused by the measuring of Table.
		/// </summary>
		/// <value>An object which represents an <see cref="IDisplacementManager"/> implementation.</value>
		public IDisplacementManager Displacer
		{
			get;
			set;
		}
		///<summary>
		///Measures and relayouts the table.
		///</summary>
		///<returns>An indication whether the table was resized.</returns>
		public bool MeasureAndRelayout()
		{
			bool resized = false;
			double exedent = 0;

			// exedent carries a row's overflow (maxHeight minus height) into the next record's
			// maxHeight, e.g. a 40 px maxHeight on a 30 px row forces the next row's maxHeight to
			// at least 10.
			foreach(TableRecord record in this.Table.Records)
			{
				IReportItemMeasurer measurer = Host.GetMeasurerFor( record );
				resized |= measurer.MeasureAndRelayout();
				record.maxHeight = Math.Max(record.maxHeight, exedent);
				exedent = record.maxHeight - record.HeightInPx;
			}
			
			if(resized)
			{	
				// Row-span cells are sized only after every record has been measured, since their
				// stretch depends on the final heights of all spanned rows.
				DistributeRowSpanExedents();

				Thickness thickness = this.Table.BorderThickness;
				// Rows are restacked from the top border plus half a grid line; the table height
				// is the sum of row heights plus the bottom border and the other half line.
				double top = thickness.Top.InPixels + HalfGridLinesThickness;
				exedent = 0;

				foreach(TableRecord record in this.Table.Records)
				{
					record.PositionYInPx = top;
					record.maxHeight = Math.Max(record.maxHeight, exedent);
					exedent = record.maxHeight - record.HeightInPx;
					top += record.HeightInPx;
				}

				top += thickness.Bottom.InPixels + HalfGridLinesThickness;
				Table.HeightInPx = top;
			}

			
			
			return resized;
		}

		#endregion // IReportItemMeasurer interface implementation

		#region Factories

		/// <summary>
		/// Creates an instance of <see cref="IReportItemMeasurer"/> for the specified table.
		/// </summary>
		/// <param name="item">An instance of the <see cref="Infragistics.Reports.Instance.Table"/> for which a measurer is created.</param>
		/// <param name="host">An instance of an object which is responsible for the lifetime and management of the measurer.</param>
		/// <returns>An <see cref="IReportItemMeasurer"/> implementation for the specified table.</returns>
		[ControlMeasurerFactory(typeof(Infragistics.Reports.Instance.Table))]
		public static IReportItemMeasurer TableMeasurerFactory(Infragistics.Reports.Instance.ReportItem item, IControlMeasurerHost host)
		{
			return new TableMeasurer((Infragistics.Reports.Instance.Table)item, host);
		}

		#endregion // Factories

		#region Properties
		private Infragistics.Reports.Instance.Table Table { get; set; }
		private double GridLinesThickness { get; set; }
		private double HalfGridLinesThickness { get; set; }
		private IControlMeasurerHost Host { get; set; }
		#endregion // Properties

		#region Private methods
		private void DistributeRowSpanExedents()
		{
			// Distribute row spans heights over the corresponding records
			var recordsWithRowSpanCells = Table.Records.Where(record => record.Fields.Any(field => Cell.GetRowSpan(field.Item.RelatedReportItem) > 1)).OrderBy(record => record.Row);			
			foreach(TableRecord record in recordsWithRowSpanCells)
			{
				int row = record.Row;
				double recordHeight = record.HeightInPx;
				var fieldsWithRowSpan = from field in record.Fields
										where Cell.GetRowSpan(field.Item.RelatedReportItem) > 1
										orderby field.HeightInPx descending
										select field;
										

				foreach(var field in fieldsWithRowSpan)
				{
					int rowSpan		= Cell.GetRowSpan( field.Item.RelatedReportItem );
					double stretch	= Table.Records.Where((r, i) => row <= i && i < row + rowSpan).Sum(r => r.HeightInPx);
					// A cell taller than the rows it spans adds the difference to the last spanned
					// row, and shorter cells there are stretched to the new height; otherwise the
					// spanning cell is stretched to fill its rows.
					if(field.HeightInPx + GridLinesThickness > stretch)
					{
						TableRecord destRecord = Table.Records[row + rowSpan - 1];
						destRecord.HeightInPx += (field.HeightInPx + GridLinesThickness - stretch);
						foreach(TableRecordField destField in Table.Records[row + rowSpan - 1].Fields)
							if(destField.HeightInPx < Table.Records[row + rowSpan - 1].HeightInPx - GridLinesThickness)
								destField.Item.HeightInPx = destField.HeightInPx = Table.Records[row + rowSpan - 1].HeightInPx - GridLinesThickness;
					}
					else
					{
						field.Item.HeightInPx = field.HeightInPx = (stretch - GridLinesThickness);
					}
					recordHeight = Math.Max(recordHeight, field.HeightInPx + GridLinesThickness);
				}
				record.maxHeight = recordHeight;
			}
		}
		#endregion // Private methods
	}
}
