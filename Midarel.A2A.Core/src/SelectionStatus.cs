namespace Midarel.A2A
{
    /// <summary>
    /// Unit Types:        Temperature
    /// </summary>
    public enum UnitTemperatureTypes
    {
        /// <summary>
        /// Celsius is the default, value 0, for any unset field of this type.
        /// </summary>
        Celsius,
        Fahrenheit
    }

    /// <summary>
    /// Unit Types:        Enthalpy
    /// </summary>
    public enum UnitEnthalpyTypes
    {
        /// <summary>
        /// KJ is the default, value 0, for any unset field of this type.
        /// </summary>
        KJ,
        BTU
    }

    /// <summary>
    /// Unit Types:        Air Alow
    /// </summary>
    public enum UnitAirAlowTypes
    {
        Meter,
        Feet
    }

    /// <summary>
    /// Language Type
    /// </summary>
    public enum LanguageTypes
    {
        /// <summary>
        /// English is value 0 and therefore the default language.
        /// </summary>
        English,
        Japanese
    }
}
