namespace Midarel.A2A.Models
{
    /// <summary>
    /// Remrak :       <PsychrometricDataPoint.cs File>
    ///                 1.Psychrometric Chart Data Point
    /// Class Name:     <PsychrometricDataPoint Class>.
    /// Creation Date:  <2012.05.10>
    /// </summary>
    public class PsychrometricDataPoint
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the dry bulb temperature.
        /// </summary>
        /// <value>
        /// The dry bulb temperature.
        /// </value>
        public double DryBulbTemperature { get; set; }

        /// <summary>
        /// Gets or sets the absolute humidity10.
        /// </summary>
        /// <value>
        /// The absolute humidity10.
        /// </value>
        public double AbsoluteHumidity10 { get; set; }

        /// <summary>
        /// Gets or sets the absolute humidity20.
        /// </summary>
        /// <value>
        /// The absolute humidity20.
        /// </value>
        public double AbsoluteHumidity20 { get; set; }

        /// <summary>
        /// Gets or sets the absolute humidity30.
        /// </summary>
        /// <value>
        /// The absolute humidity30.
        /// </value>
        public double AbsoluteHumidity30 { get; set; }

        /// <summary>
        /// Gets or sets the absolute humidity40.
        /// </summary>
        /// <value>
        /// The absolute humidity40.
        /// </value>
        public double AbsoluteHumidity40 { get; set; }

        /// <summary>
        /// Gets or sets the absolute humidity50.
        /// </summary>
        /// <value>
        /// The absolute humidity50.
        /// </value>
        public double AbsoluteHumidity50 { get; set; }

        /// <summary>
        /// Gets or sets the absolute humidity60.
        /// </summary>
        /// <value>
        /// The absolute humidity60.
        /// </value>
        public double AbsoluteHumidity60 { get; set; }

        /// <summary>
        /// Gets or sets the absolute humidity70.
        /// </summary>
        /// <value>
        /// The absolute humidity70.
        /// </value>
        public double AbsoluteHumidity70 { get; set; }

        /// <summary>
        /// Gets or sets the absolute humidity80.
        /// </summary>
        /// <value>
        /// The absolute humidity80.
        /// </value>
        public double AbsoluteHumidity80 { get; set; }

        /// <summary>
        /// Gets or sets the absolute humidity90.
        /// </summary>
        /// <value>
        /// The absolute humidity90.
        /// </value>
        public double AbsoluteHumidity90 { get; set; }

        /// <summary>
        /// Gets or sets the absolute humidity100.
        /// </summary>
        /// <value>
        /// The absolute humidity100.
        /// </value>
        public double AbsoluteHumidity100 { get; set; }

        #endregion Public Properties
    }
}
