namespace Midarel.A2A.Infrastructure
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    using Midarel.A2A.Models;
    using Midarel.A2A.Properties;

    using Unity;
    using CommonServiceLocator;

    /// <summary>
    /// A converter that can convert a string by applying string formatting, if needed
    /// </summary>
    public class StringFormatConverter : IValueConverter
    {
        #region Implementation of IVauleConverter

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null binding value shows as an empty string rather than failing on ToString.
            if (value == null)
            {
                return string.Empty;
            }

            string convertedString = value.ToString();
            if (parameter is string)
            {
                // The parameter is the format and the value fills its placeholder; for example,
                // parameter "Total: {0}" with value 12 gives "Total: 12". A parameter that is not
                // a string leaves the plain ToString result.
                convertedString = string.Format(parameter.ToString(), convertedString);
            }

            return convertedString;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; a two-way binding using this converter throws when the target pushes a
            // value back.
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// A converter that can convert a unit string and adding unit text.
    /// </summary>
    public class UnitStringConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            string convertedString = value.ToString();
            // Here the roles are reversed from StringFormatConverter: the bound value is the
            // format and the unit text fills its placeholder, so the value should contain {0}.
            if (parameter is string)
            {
                string unitString = string.Empty;

                // user selection
                IUnityContainer locator = ServiceLocator.Current.GetInstance<IUnityContainer>();
                // The user setting is resolved on every conversion, so a unit change shows up the
                // next time the binding updates.
                IUserSetting userSetting = locator.Resolve(typeof(IUserSetting)) as IUserSetting;

                // Recognised parameters are TEMP, AIR and ENT; any other string, or an unmatched
                // unit enum, leaves the unit text empty, so the placeholder is filled with an
                // empty string.
                switch (parameter.ToString())
                {
                    case "TEMP":
                        switch (userSetting.PsychrometricSetting.UnitTemperature)
                        {
                            case UnitTemperatureTypes.Celsius:
                                unitString = Resources.General_TemperatureCelsius;
                                break;
                            case UnitTemperatureTypes.Fahrenheit:
                                unitString = Resources.General_TemperatureFahrenheit;
                                break;
                            default: 
                                break;
                        }

                        break;
                    case "AIR":
                        switch (userSetting.PsychrometricSetting.UnitAirflow)
                        {
                            case UnitAirAlowTypes.Meter:
                                unitString = Resources.General_DischargeMeterPerHour;
                                break;
                            case UnitAirAlowTypes.Feet:
                                unitString = Resources.General_DischargeCubicFeetPerMinute;
                                break;
                            default:
                                break;
                        }

                        break;
                    case "ENT":
                        switch (userSetting.PsychrometricSetting.UnitEnthalpy)
                        {
                            case UnitEnthalpyTypes.KJ:
                                unitString = Resources.General_EnthalpyKjPerKg;
                                break;
                            case UnitEnthalpyTypes.BTU:
                                unitString = Resources.General_EnthalpyBtuPerLb;
                                break;
                            default:
                                break;
                        }

                        break;
                    default:
                        break;
                }

                // A bound value containing braces that are not a valid placeholder makes
                // string.Format throw.
                convertedString = string.Format(convertedString, unitString);
            }

            return convertedString;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// A number trimming converter.
    /// </summary>
    public class NumberConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // Null returns the integer 0 rather than a formatted string, so the target
                // receives a different type in this case.
                return 0;
            }

            decimal number = 0;
            // A value that fails to parse is shown as zero formatted with the parameter.
            decimal.TryParse(value.ToString(), out number);

            // The parameter is used as a decimal format string, so it must be supplied; for
            // example, "0.00" turns 3.14159 into "3.14".
            return number.ToString(parameter.ToString());
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return 0;
            }

            string str = value.ToString();

            decimal number;
            // Text that does not parse as a decimal is written back as 0 instead of raising a
            // validation error.
            if (decimal.TryParse(str, out number))
            {
                return number;
            }

            return 0;
        }
        #endregion
    }

    /// <summary>
    /// A temperature converter.
    /// </summary>
    public class TemperatureConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // The temperature, airflow and enthalpy converters assume the stored value is in
                // metric units and convert it to the user's chosen unit for display.
                return null;
            }

            double temperature = 0;
            // An unparsable value becomes zero degrees Celsius before conversion.
            double.TryParse(value.ToString(), out temperature);

            // user selection
            IUnityContainer locator = ServiceLocator.Current.GetInstance<IUnityContainer>();
            IUserSetting userSetting = locator.Resolve(typeof(IUserSetting)) as IUserSetting;
            
            Calculater.ConvertCalculater converter = new Calculater.ConvertCalculater(userSetting);
            // A new ConvertCalculater is built on each call, so it always reflects the current
            // unit selection.
            return converter.TemperatureFromC(temperature);
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            double temperature = 0;
            double.TryParse(value.ToString(), out temperature);

            // user selection
            IUnityContainer locator = ServiceLocator.Current.GetInstance<IUnityContainer>();
            IUserSetting userSetting = locator.Resolve(typeof(IUserSetting)) as IUserSetting;

            Calculater.ConvertCalculater converter = new Calculater.ConvertCalculater(userSetting);
            // Entered text is converted back to Celsius for storage; text that fails to parse is
            // treated as zero in the display unit.
            return converter.TemperatureToC(temperature);
        }

        #endregion
    }

    /// <summary>
    /// An airflow converter.
    /// </summary>
    public class AirflowConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            double airflow = 0;
            double.TryParse(value.ToString(), out airflow);

            // user selection
            IUnityContainer locator = ServiceLocator.Current.GetInstance<IUnityContainer>();
            IUserSetting userSetting = locator.Resolve(typeof(IUserSetting)) as IUserSetting;

            Calculater.ConvertCalculater converter = new Calculater.ConvertCalculater(userSetting);
            return converter.AirflowFromM(airflow);
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            double airflow = 0;
            // Entered airflow is parsed as a double; text that fails to parse becomes zero.
            double.TryParse(value.ToString(), out airflow);

            // user selection
            IUnityContainer locator = ServiceLocator.Current.GetInstance<IUnityContainer>();
            IUserSetting userSetting = locator.Resolve(typeof(IUserSetting)) as IUserSetting;

            Calculater.ConvertCalculater converter = new Calculater.ConvertCalculater(userSetting);
            return converter.AirflowToM(airflow);
        }

        #endregion
    }

    /// <summary>
    /// An enthalpy converter.
    /// </summary>
    public class EnthalpyConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // Unlike the temperature and airflow converters, enthalpy returns 0 rather than
                // null for a null value.
                return 0;
            }

            double enthalpy = 0;
            double.TryParse(value.ToString(), out enthalpy);

            // user selection
            IUnityContainer locator = ServiceLocator.Current.GetInstance<IUnityContainer>();
            IUserSetting userSetting = locator.Resolve(typeof(IUserSetting)) as IUserSetting;

            Calculater.ConvertCalculater converter = new Calculater.ConvertCalculater(userSetting);
            return converter.EnthalpyFromJ(enthalpy);
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return 0;
            }

            double enthalpy = 0;
            double.TryParse(value.ToString(), out enthalpy);

            // user selection
            IUnityContainer locator = ServiceLocator.Current.GetInstance<IUnityContainer>();
            IUserSetting userSetting = locator.Resolve(typeof(IUserSetting)) as IUserSetting;

            Calculater.ConvertCalculater converter = new Calculater.ConvertCalculater(userSetting);
            return converter.EnthalpyToJ(enthalpy);
        }

        #endregion
    }
    #region MultiBinding converters
    /// <summary>
    /// A multi binding converter for double checking.
    /// </summary>
    public class MultiBoolAndConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null array gives false even when inversion is requested, because the parameter is
            // not checked on this path.
            if (value == null)
            {
                return false;
            }
            
            bool convertedResult = true;
            foreach (var item in value)
            {
                // An unset binding counts as false, so the AND result is true only when every
                // source is bound and true; an empty array gives true. A bound non-bool throws on
                // the cast.
                if (item == DependencyProperty.UnsetValue || !(bool)item)
                {
                    convertedResult = false;
                    break;
                }
            }

            // Parameter "true" inverts the result, turning this into NAND.
            if (parameter is string && parameter.ToString() == "true")
            {
                return !convertedResult;
            }

            return convertedResult;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return new object[] { false, false };
            }

            // The single target value is copied to two sources, so this assumes a two-source
            // MultiBinding; a non-bool value throws on the cast.
            return new object[] { (bool)value, (bool)value };
        }
        #endregion
    }

    /// <summary>
    /// A multi binding converter for double checking.
    /// </summary>
    public class MultiBoolOrConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }

            bool convertedResult = false;
            foreach (var item in value)
            {
                // An unset binding counts as false; an empty array gives false. With parameter
                // "true" the result is inverted, giving NOR.
                if (item != DependencyProperty.UnsetValue && (bool)item)
                {
                    convertedResult = true;
                    break;
                }
            }

            if (parameter is string && parameter.ToString() == "true")
            {
                return !convertedResult;
            }

            return convertedResult;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return new object[] { false, false };
            }

            return new object[] { (bool)value, (bool)value };
        }
        #endregion
    }
    #endregion // MultiBinding converters
}
