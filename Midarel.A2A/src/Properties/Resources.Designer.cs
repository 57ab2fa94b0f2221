// Strongly typed access to the localised strings of Resources.resx (English) and Resources.ja.resx
// (Japanese); Culture is switched by CultureResources.
using System.Globalization;
using System.Resources;

namespace Midarel.A2A.Properties
{
    /// <summary>
    /// Localised strings.
    /// </summary>
    public class Resources
    {
        private static readonly ResourceManager resourceManager =
            new ResourceManager("Midarel.A2A.src.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// Culture the strings are read in; null reads in the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static ResourceManager ResourceManager
        {
            get { return resourceManager; }
        }

        public static string General_TemperatureCelsius
        {
            get { return resourceManager.GetString("General_TemperatureCelsius", Culture); }
        }

        public static string General_TemperatureFahrenheit
        {
            get { return resourceManager.GetString("General_TemperatureFahrenheit", Culture); }
        }

        public static string General_DischargeMeterPerHour
        {
            get { return resourceManager.GetString("General_DischargeMeterPerHour", Culture); }
        }

        public static string General_DischargeCubicFeetPerMinute
        {
            get { return resourceManager.GetString("General_DischargeCubicFeetPerMinute", Culture); }
        }

        public static string General_EnthalpyKjPerKg
        {
            get { return resourceManager.GetString("General_EnthalpyKjPerKg", Culture); }
        }

        public static string General_EnthalpyBtuPerLb
        {
            get { return resourceManager.GetString("General_EnthalpyBtuPerLb", Culture); }
        }

        public static string ReportView_OutdoorAirLoadAirToAir
        {
            get { return resourceManager.GetString("ReportView_OutdoorAirLoadAirToAir", Culture); }
        }

        public static string ReportView_OutdoorAirLoadSensible
        {
            get { return resourceManager.GetString("ReportView_OutdoorAirLoadSensible", Culture); }
        }

        public static string ReportView_OutdoorAirLoadConventional
        {
            get { return resourceManager.GetString("ReportView_OutdoorAirLoadConventional", Culture); }
        }

        public static string OptionView_OptionLanguageComboBox1
        {
            get { return resourceManager.GetString("OptionView_OptionLanguageComboBox1", Culture); }
        }

        public static string OptionView_OptionLanguageComboBox2
        {
            get { return resourceManager.GetString("OptionView_OptionLanguageComboBox2", Culture); }
        }

        public static string OptionView_OptionContentTitle
        {
            get { return resourceManager.GetString("OptionView_OptionContentTitle", Culture); }
        }

        public static string Message_ProcessingMessage
        {
            get { return resourceManager.GetString("Message_ProcessingMessage", Culture); }
        }

        public static string MainToolBarView_AppearanceButton
        {
            get { return resourceManager.GetString("MainToolBarView_AppearanceButton", Culture); }
        }

        public static string SelectionView_Title
        {
            get { return resourceManager.GetString("SelectionView_Title", Culture); }
        }

        public static string PsychrometricChartView_Title
        {
            get { return resourceManager.GetString("PsychrometricChartView_Title", Culture); }
        }

        public static string OptionView_Title
        {
            get { return resourceManager.GetString("OptionView_Title", Culture); }
        }

        public static string Message_NewFile
        {
            get { return resourceManager.GetString("Message_NewFile", Culture); }
        }

        public static string Message_SaveComplete
        {
            get { return resourceManager.GetString("Message_SaveComplete", Culture); }
        }

        public static string Message_AppearanceError
        {
            get { return resourceManager.GetString("Message_AppearanceError", Culture); }
        }

        public static string Message_OpenError
        {
            get { return resourceManager.GetString("Message_OpenError", Culture); }
        }
    }
}
