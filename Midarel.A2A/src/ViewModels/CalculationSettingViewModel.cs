/*
 * Presents the heating and cooling calculation settings from the shared selection settings for
 * editing, and tracks whether the user has changed them. The constructor subscribes one handler to
 * both setting objects. It then seeds whichever one matches the current mode with the selection's
 * return-air and outdoor-air temperatures and humidities. Heating versus cooling mode is
 * recomputed on every read from the selection's two dry-bulb temperatures. Temperature limits are
 * held in Celsius and converted to the user's display unit on each read, through a converter built
 * from the user setting.
 */
namespace Midarel.A2A.ViewModels
{
    using System.Linq.Expressions;

    using Infragistics.Controls.Editors;

    using Microsoft.Practices.Prism.ViewModel;

    using Midarel.A2A.Calculater;
    using Midarel.A2A.Models;
    using Midarel.A2A.Framework;
    using Midarel.A2A.Properties;

    /// <summary>
    /// ViewModel for the calculation setting view
    /// </summary>
    public class CalculationSettingViewModel : NotificationObject
    {
        #region Constants

        /// <summary>
        /// The maximum indoor temperature
        /// </summary>
        private const double MaxTemperatureIndoor = 40d;

        /// <summary>
        /// The minimum indoor temperature
        /// </summary>
        private const double MinTemperatureIndoor = 5d;

        /// <summary>
        /// The maximum outdoor temperature
        /// </summary>
        private const double MaxTemperatureOutdoor = 43d;

        /// <summary>
        /// The minimum outdoor temperature
        /// </summary>
        private const double MinTemperatureOutdoor = -15d;

        #endregion

        #region Members
        /// <summary>
        /// The selection settings
        /// </summary>
        private ISelectionSettings settings;

        /// <summary>
        /// The user setting
        /// </summary>
        private IUserSetting userSetting;

        /// <summary>
        /// Whether the calculation settings have local changes
        /// </summary>
        private bool hasLocalChanges;

        /// <summary>
        /// The converter
        /// </summary>
        private ConvertCalculater converter;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculationSettingViewModel"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="userSetting">The user setting.</param>
        public CalculationSettingViewModel(ISelectionSettings settings, IUserSetting userSetting)
        {
            // Both dependencies are stored first because IsHeating, read a few lines below, goes
            // through this.settings.
            this.settings = settings;
            this.userSetting = userSetting;

            // The handler is attached before the seeding below, so if those assignments raise
            // PropertyChanged they already count as local changes.
            this.HeatingCalculationSetting = this.settings.CalculationHeating;
            this.HeatingCalculationSetting.PropertyChanged += this.OnCalculationSettingPropertyChanged;
            this.CoolingCalculationSetting = this.settings.CalculationCooling;
            this.CoolingCalculationSetting.PropertyChanged += this.OnCalculationSettingPropertyChanged;

            SelectionData selection = this.settings.Selection;
            // Only the setting for the current mode is seeded; the other keeps whatever values the
            // selection settings already hold.
            CalculationSetting setting = this.IsHeating ? this.HeatingCalculationSetting : this.CoolingCalculationSetting;
            setting.IndoorDryBulbTemperature = selection.ReturnAirDryBulbTemperature;
            setting.IndoorRelativeHumidity = selection.ReturnAirRelativeHumidity;
            setting.OutdoorDryBulbTemperature = selection.OutdoorAirDryBulbTemperature;
            setting.OutdoorRelativeHumidity = selection.OutdoorAirRelativeHumidity;

            // The converter is created last; nothing before this line reads it, but the constraint
            // properties below depend on it.
            this.converter = new ConvertCalculater(this.userSetting);
        }

        #endregion

        public CalculationSetting HeatingCalculationSetting { get; private set; }

        public CalculationSetting CoolingCalculationSetting { get; private set; }

        public bool IsHeating
        {
            // Equal temperatures count as heating: for example, return air at 22 and outdoor air
            // at 5 give true, while 22 and 30 give false. Nothing in this class raises a change
            // for this property, so bindings see a new value only when they re-read it.
            get { return this.settings.Selection.ReturnAirDryBulbTemperature >= this.settings.Selection.OutdoorAirDryBulbTemperature; }
        }

        public bool IsHeatingEnabled
        {
            get { return !this.IsHeating; }
        }

        public bool IsCoolingEnabled
        {
            get { return this.IsHeating; }
        }

        public ValueConstraint IndoorDryBulbTemperatureConstraint
        {
            get
            {
                // A new constraint is built on each read, so the allowed indoor range of 5 to 40
                // degrees Celsius follows the current unit without caching.
                return new ValueConstraint()
                {
                    MaxInclusive = this.converter.TemperatureFromC(MaxTemperatureIndoor),
                    MinInclusive = this.converter.TemperatureFromC(MinTemperatureIndoor)
                };
            }
        }

        public ValueConstraint OutdoorDryBulbTemperatureConstraint
        {
            get
            {
                // Same conversion as the indoor constraint, applied to the outdoor limits of -15
                // to 43 degrees Celsius.
                return new ValueConstraint()
                {
                    MaxInclusive = this.converter.TemperatureFromC(MaxTemperatureOutdoor),
                    MinInclusive = this.converter.TemperatureFromC(MinTemperatureOutdoor)
                };
            }
        }

        public string UnitTemperature
        {
            get 
            {
                // The unit label comes from the selection settings' options, not from the user
                // setting the converter is built with. Any unit type other than the two listed
                // yields an empty label.
                switch (this.settings.Options.UnitTemperature)
                {
                    case UnitTemperatureTypes.Celsius:
                        return Resources.General_TemperatureCelsius;
                    case UnitTemperatureTypes.Fahrenheit:
                        return Resources.General_TemperatureFahrenheit;
                    default: return string.Empty;
                }
            }
        }

        public bool CanSubmit
        {
            // Submission is never blocked; the handler below re-announces this property after each
            // edit so bindings re-read it.
            get { return true; }
        }

        public bool HasChanges
        {
            // The flag is set by the change handler and nothing in this class clears it. Setting
            // it raises no change notification for HasChanges itself.
            get { return this.hasLocalChanges; }
        }

        #region EventHandling

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnCalculationSettingPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // One handler serves both the heating and cooling settings, so an edit to either marks
            // local changes. Any of the nine listed property names sets the flag and re-announces
            // CanSubmit; any other property name is ignored.
            if (args.PropertyName == CalculationSetting.IndoorDryBulbTemperaturePropertyName)
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged<bool>(() => this.CanSubmit);
            }

            if (args.PropertyName == CalculationSetting.IndoorRelativeHumidityPropertyName)
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged<bool>(() => this.CanSubmit);
            }

            if (args.PropertyName == CalculationSetting.OutdoorDryBulbTemperaturePropertyName)
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged<bool>(() => this.CanSubmit);
            }

            if (args.PropertyName == CalculationSetting.OutdoorRelativeHumidityPropertyName)
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged<bool>(() => this.CanSubmit);
            }

            if (args.PropertyName == CalculationSetting.HoursInDayPropertyName)
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged<bool>(() => this.CanSubmit);
            }

            if (args.PropertyName == CalculationSetting.DaysInMonthPropertyName)
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged<bool>(() => this.CanSubmit);
            }

            if (args.PropertyName == CalculationSetting.MonthsInYearPropertyName)
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged<bool>(() => this.CanSubmit);
            }

            if (args.PropertyName == CalculationSetting.EnergyCostPropertyName)
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged<bool>(() => this.CanSubmit);
            }

            if (args.PropertyName == CalculationSetting.CopPropertyName)
            {
                this.hasLocalChanges = true;
                this.RaisePropertyChanged<bool>(() => this.CanSubmit);
            }
        }

        #endregion
    }
}
