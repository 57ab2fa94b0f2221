using System;
using Midarel.A2A.Framework;

namespace Midarel.A2A.Models
{
    /// <summary>
    /// Class Type:     Model
    /// Summary:        Selection Condition data.
    ///                 Indicator data ON/OFF.
    /// Remark:         -
    /// Initial Date:   2012.04.25
    /// Update Date:    -
    /// </summary>
    public class SelectionSettings : DomainObject, ISelectionSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionSettings"/> class.
        /// </summary>
        public SelectionSettings()
        {
            this.Selection = new SelectionData();
            this.CalculationHeating = new CalculationSetting();
            this.CalculationCooling = new CalculationSetting();
            this.Options = new OptionSetting();
        }

        /// <summary>
        /// Gets or sets the selection.
        /// </summary>
        /// <value>The selection.</value>
        public SelectionData Selection { get; set; }

        /// <summary>
        /// Gets or sets the calculation heating.
        /// </summary>
        /// <value>
        /// The calculation heating.
        /// </value>
        public CalculationSetting CalculationHeating { get; set; }

        /// <summary>
        /// Gets or sets the calculation cooling.
        /// </summary>
        /// <value>
        /// The calculation cooling.
        /// </value>
        public CalculationSetting CalculationCooling { get; set; }

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        /// <value>The options.</value>
        public OptionSetting Options { get; set; }

        /// <summary>
        /// Updates the settings.
        /// </summary>
        public void UpdateSettings()
        {
            // Replaces every setting with a freshly constructed default instance, so listeners
            // receive the same notifications as for a real update but with default values.
            UpdateSettings(new SelectionSettings());
        }

        /// <summary>
        /// Updates all settings data.
        /// </summary>
        /// <param name="newSettings">The new settings data.</param>
        public void UpdateSettings(SelectionSettings newSettings)
        {
            // Listeners are told before the references change, so any handler reacting to this
            // name still sees the old objects.
            RaisePropertyChanged("DeletePropertyChanged");
            // The new objects are taken by reference, not copied; later edits to newSettings show
            // up here too. A null newSettings throws here, after the first notification has
            // already gone out.
            this.Selection = newSettings.Selection;
            this.CalculationHeating = newSettings.CalculationHeating;
            this.CalculationCooling = newSettings.CalculationCooling;
            this.Options = newSettings.Options;
            // These three names are raised only after all four references are swapped, so handlers
            // always read a consistent set.
            RaisePropertyChanged("UpdateSettingOption");
            RaisePropertyChanged("UpdateSetting");
            RaisePropertyChanged("UpdateLanguage");
        }
    }
}
