namespace Midarel.A2A.Infrastructure
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading;

    using Midarel.A2A.Properties;

    /// <summary>
    /// The cultures of the languages offered, and the switch between them.
    /// </summary>
    public static class CultureResources
    {
        /// <summary>
        /// Culture of each language.
        /// </summary>
        public static readonly IDictionary<LanguageTypes, CultureInfo> Cultures = new Dictionary<LanguageTypes, CultureInfo>
            {
                { LanguageTypes.English, CultureInfo.GetCultureInfo("en") },
                { LanguageTypes.Japanese, CultureInfo.GetCultureInfo("ja") }
            };

        /// <summary>
        /// Reads the localised strings in the culture given from now on; windows opened afterwards
        /// and strings the view models raise again show that language.
        /// </summary>
        public static void ChangeCulture(CultureInfo culture)
        {
            Resources.Culture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
