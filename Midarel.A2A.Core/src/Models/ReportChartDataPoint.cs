namespace Midarel.A2A.Models
{
    /// <summary>
    /// Remrak :       <ReportChartDataPoint.cs File>
    ///                 1.ReportChartDataPoint
    /// Class Name:     <ReportChartDataPoint Class>.
    /// Creation Date:  <09.06.2012>
    /// </summary>
    public class ReportChartDataPoint
    {
        /// <summary>
        /// Gets or sets the point X.
        /// </summary>
        /// <value>
        /// The point X.
        /// </value>
        public double PointX { get; set; }

        /// <summary>
        /// Gets or sets the point Y1.
        /// </summary>
        /// <value>
        /// The point Y1.
        /// </value>
        public double PointY1 { get; set; }

        /// <summary>
        /// Gets or sets the point Y2.
        /// </summary>
        /// <value>
        /// The point Y2.
        /// </value>
        public double PointY2 { get; set; }

        /// <summary>
        /// Gets or sets the point Y3.
        /// </summary>
        /// <value>
        /// The point Y3.
        /// </value>
        public double PointY3 { get; set; }

        /// <summary>
        /// Gets or sets the item name.
        /// </summary>
        /// <value>
        /// The item name.
        /// </value>
        public string ItemName { get; set; }
    }
}
