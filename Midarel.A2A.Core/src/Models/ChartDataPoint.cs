namespace Midarel.A2A.Models
{
    /// <summary>
    /// Remrak :       <ChartDataPoint.cs File>
    ///                 1.ChartDataPoint
    /// Class Name:     <ChartDataPoint Class>.
    /// Creation Date:  <2012.05.10>
    /// </summary>
    public class ChartDataPoint
    {
        #region
        /// <summary>
        /// Gets or sets the dry bulb temperature.
        /// </summary>
        /// <value>
        /// The dry bulb temperature. 
        /// </value>
        public double DryBulbTemperature { get; set; }

        /// <summary>
        /// Gets or sets the point.
        /// </summary>
        /// <value>
        /// The point.
        /// </value>
        public double Point { get; set; }


        /// <summary>
        /// Gets or sets the tool tip temperature.
        /// </summary>
        /// <value>
        /// The tool tip temperature.
        /// </value>
        public string ToolTipTemperature { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is change tool tip.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is change tool tip; otherwise, <c>false</c>.
        /// </value>
        public bool IsChangeToolTip { get; set; }
        #endregion

    }
}
