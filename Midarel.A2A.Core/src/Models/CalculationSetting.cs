/*
 * Holds the inputs for a calculation: indoor and outdoor temperature and humidity, operating
 * hours, days and months, energy cost per unit and COP. Each property validates and raises change
 * notification through the DomainObject base. DataAnnotations attributes mark all of them
 * required, and the three operating-time counts also carry ranges.
 */
using System.ComponentModel.DataAnnotations;

using Midarel.A2A.Framework;

namespace Midarel.A2A.Models
{
	/// <summary>
	/// 算出の設定値。
	/// </summary>
	public class CalculationSetting : DomainObject
	{
		/// <summary>
		/// Backing fields for the properties below; the setters change them only after a value has
		/// passed the equality check.
		/// </summary>
		private double indoorDryBulbTemperature;
		private double indoorRelativeHumidity;
		private double outdoorDryBulbTemperature;
		private double outdoorRelativeHumidity;
		private int    hoursInDay;
		private int    daysInMonth;
		private int    monthsInYear;
		private double energyCost;
		private double cop;

		/// <summary>
		/// 変更通知のプロパティ名。
		/// </summary>
		public const string IndoorDryBulbTemperaturePropertyName	= "IndoorDryBulbTemperature";
		/// <summary>
		/// The setters pass string literals equal to these constants rather than the constants, so
		/// renaming a property means updating both.
		/// </summary>
		public const string IndoorRelativeHumidityPropertyName	= "IndoorRelativeHumidity";
		public const string OutdoorDryBulbTemperaturePropertyName	= "OutdoorDryBulbTemperature";
		public const string OutdoorRelativeHumidityPropertyName	= "OutdoorRelativeHumidity";
		public const string HoursInDayPropertyName	= "HoursInDay";
		public const string DaysInMonthPropertyName	= "DaysInMonth";
		public const string MonthsInYearPropertyName	= "MonthsInYear";
		public const string EnergyCostPropertyName	= "EnergyCost";
		public const string CopPropertyName	= "Cop";


		/// <summary>
		/// Create an instance of <see cref="CalculationSetting"/>.
		/// </summary>
		public CalculationSetting()
		{
			// Only these two temperatures and the two values below get non-zero defaults; both
			// humidities and the hours, days and months counts start at 0.
			this.indoorDryBulbTemperature	= 5;
			this.outdoorDryBulbTemperature	= 5;

			// A new setting therefore starts with energy cost 0.01 and COP 1.5.
			this.energyCost	= 0.01;
			this.cop		= 1.5;
		}


		/// <summary>
		/// 室内乾球温度。
		/// </summary>
		[Required]
		public double IndoorDryBulbTemperature
		{
			get
			{
				return this.indoorDryBulbTemperature;
			}
			set
			{
				// Assigning the value already held does nothing: no validation, no notification.
				// For a double, NaN never equals itself, so assigning NaN always passes this
				// check.
				if( this.indoorDryBulbTemperature != value ) {
					// Validation receives the incoming value while the field still holds the old
					// one, and notification comes after the write so listeners read the new value.
					ValidateProperty( "IndoorDryBulbTemperature", value );

					this.indoorDryBulbTemperature = value;
					RaisePropertyChanged( "IndoorDryBulbTemperature" );
				}
			}
		}

		/// <summary>
		/// 室内相対湿度。
		/// </summary>
		[Required]
		public double IndoorRelativeHumidity
		{
			get
			{
				return this.indoorRelativeHumidity;
			}
			set
			{
				if( this.indoorRelativeHumidity != value ) {
					ValidateProperty( "IndoorRelativeHumidity", value );

					this.indoorRelativeHumidity = value;
					RaisePropertyChanged( "IndoorRelativeHumidity" );
				}
			}
		}

		/// <summary>
		/// 室外乾球温度。
		/// </summary>
		[Required]
		public double OutdoorDryBulbTemperature
		{
			get
			{
				return this.outdoorDryBulbTemperature;
			}
			set
			{
				if( this.outdoorDryBulbTemperature != value ) {
					ValidateProperty( "OutdoorDryBulbTemperature", value );

					this.outdoorDryBulbTemperature = value;
					RaisePropertyChanged( "OutdoorDryBulbTemperature" );
				}
			}
		}

		/// <summary>
		/// 室外相対湿度。
		/// </summary>
		[Required]
		public double OutdoorRelativeHumidity
		{
			get
			{
				return this.outdoorRelativeHumidity;
			}
			set
			{
				if( this.outdoorRelativeHumidity != value ) {
					ValidateProperty( "OutdoorRelativeHumidity", value );

					this.outdoorRelativeHumidity = value;
					RaisePropertyChanged( "OutdoorRelativeHumidity" );
				}
			}
		}


		/// <summary>
		/// 時間当たりの稼働時間。
		/// </summary>
		[Required]
		[Range(0, 24)]
		public int HoursInDay
		{
			get
			{
				return this.hoursInDay;
			}
			set
			{
				// The Range bounds are inclusive, so 0 and 24 both fall inside while 25 lies
				// outside.
				if( this.hoursInDay != value ) {
					ValidateProperty( "HoursInDay", value );

					this.hoursInDay = value;
					RaisePropertyChanged( "HoursInDay" );
				}
			}
		}

		/// <summary>
		/// 月当たりの稼働日数。
		/// </summary>
		[Required]
		[Range(0, 31)]
		public int DaysInMonth
		{
			get
			{
				return this.daysInMonth;
			}
			set
			{
				if( this.daysInMonth != value ) {
					// With Range(0, 31), every day count from 0 through 31 is within bounds, 32 is
					// not.
					ValidateProperty( "DaysInMonth", value );

					this.daysInMonth = value;
					RaisePropertyChanged( "DaysInMonth" );
				}
			}
		}

		/// <summary>
		/// 年当たりの稼働月数。
		/// </summary>
		[Required]
		[Range(0, 12)]
		public int MonthsInYear
		{
			get
			{
				return this.monthsInYear;
			}
			set
			{
				if( this.monthsInYear != value ) {
					// The month count is bounded by Range(0, 12), inclusive at both ends.
					ValidateProperty( "MonthsInYear", value );

					this.monthsInYear = value;
					RaisePropertyChanged( "MonthsInYear" );
				}
			}
		}

		/// <summary>
		/// 電力料金単価。(/kWh)
		/// </summary>
		[Required]
		public double EnergyCost
		{
			get
			{
				return this.energyCost;
			}
			set
			{
				if( this.energyCost != value ) {
					ValidateProperty( "EnergyCost", value );

					this.energyCost = value;
					RaisePropertyChanged( "EnergyCost" );
				}
			}
		}

		/// <summary>
		/// COP。
		/// </summary>
		[Required]
		public double Cop
		{
			get
			{
				return this.cop;
			}
			set
			{
				// COP follows the same order of check, validate, store and notify as the other
				// properties.
				if( this.cop != value ) {
					ValidateProperty( "Cop", value );

					this.cop = value;
					RaisePropertyChanged( "Cop" );
				}
			}
		}
	}
}
