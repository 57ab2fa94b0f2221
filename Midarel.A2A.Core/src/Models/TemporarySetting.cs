using Midarel.A2A.Framework;

namespace Midarel.A2A.Models
{
    /// <summary>
    /// Remrak :       <TemporarySetting.cs File>
    /// user settings
    /// </summary>
    public class TemporarySetting : DomainObject
    {
        /// <summary>
        /// Summary   : Get the property
        /// Default constructor
        /// </summary>
        public TemporarySetting()
        {

        }

        /// <summary>
        /// Gets or sets the annual cost image.
        /// </summary>
        /// <value>
        /// Chart Image
        /// </value>
        public byte[] AnnualCostImage { get; set; }

        /// <summary>
        /// Gets or sets the pay back image.
        /// </summary>
        /// <value>
        /// The pay back image.
        /// </value>
        public byte[] PayBackImage { get; set; }

        /// <summary>
        /// Gets or sets the outdoor air load image.
        /// </summary>
        /// <value>
        /// The outdoor air load image.
        /// </value>
        public byte[] OutdoorAirLoadImage { get; set; }

        /// <summary>
        /// Gets or sets the psychrometric image.
        /// </summary>
        /// <value>
        /// The psychrometric image.
        /// </value>
        public byte[] PsychrometricImage { get; set; }

        /// <summary>
        /// Clears the setting.
        /// </summary>
        public void ClearSetting()
        {
            // Setting the images to null, not empty arrays, lets callers test with a null check
            // whether an image still needs to be rendered.
            this.AnnualCostImage = null;
            this.PayBackImage = null;
            this.OutdoorAirLoadImage = null;
            this.PsychrometricImage = null;
        }
    }
}
