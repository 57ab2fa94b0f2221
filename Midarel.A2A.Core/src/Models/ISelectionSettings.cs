using System.ComponentModel;

namespace Midarel.A2A.Models
{
    /// <summary>
    /// Interface        : <ISelectionSettings>
    /// Class Name       : <SelectionSettings.cs>
    /// </summary>
    public interface ISelectionSettings
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the selection.
        /// </summary>
        /// <value>The selection.</value>
        SelectionData Selection { get; set; }

        /// <summary>
        /// Gets or sets the calculation heating.
        /// </summary>
        /// <value>
        /// The calculation heating.
        /// </value>
        CalculationSetting CalculationHeating { get; set; }

        /// <summary>
        /// Gets or sets the calculation cooling.
        /// </summary>
        /// <value>
        /// The calculation cooling.
        /// </value>
        CalculationSetting CalculationCooling { get; set; }

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        /// <value>The options.</value>
        OptionSetting Options { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Updates the settings.
        /// </summary>
        void UpdateSettings();

        /// <summary>
        /// Updates the settings.
        /// </summary>
        /// <param name="newSettings">The new settings.</param>
        void UpdateSettings(SelectionSettings newSettings);

        #endregion Public Methods

        #region Public Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;

        #endregion Public Events
    }
}
