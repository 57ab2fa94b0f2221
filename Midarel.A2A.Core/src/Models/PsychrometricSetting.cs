/*
 * Keeps the settings for the psychrometric chart: atmospheric pressure, units for temperature,
 * airflow and enthalpy, and the chart image as raw bytes. The constructor sets the pressure and
 * units, while the image starts null. Each setter validates and notifies through DomainObject only
 * when the value changes.
 */
using Midarel.A2A.Framework;

namespace Midarel.A2A.Models
{
	/// <summary>
	/// 空調図の設定値。
	/// </summary>
	public class PsychrometricSetting : DomainObject
	{
		/// <summary>
		/// These unit fields belong to this object alone; they are separate fields from the
		/// like-named ones in OptionSetting.
		/// </summary>
		private	double					atmosphericPressure;
		private	UnitTemperatureTypes	unitTemperature;
		private	UnitAirAlowTypes		unitAirflow;
		private	UnitEnthalpyTypes	unitEnthalpy;
		private	byte[]					psychrometricImage;


		/// <summary>
		/// Create an instance of <see cref="PsychrometricSetting"/>.
		/// </summary>
		public PsychrometricSetting()
		{
			// Pressure starts at 101325, the units at Celsius, Meter and KJ.
			this.atmosphericPressure	= 101325;

			this.unitTemperature	= UnitTemperatureTypes.Celsius;
			this.unitAirflow		= UnitAirAlowTypes.Meter;
			this.unitEnthalpy	= UnitEnthalpyTypes.KJ;
		}


		/// <summary>
		/// 大気圧。
		/// </summary>
		public double AtmosphericPressure
		{
			get
			{
				return this.atmosphericPressure;
			}
			set
			{
				// A double equal to the current value causes no validation or notification.
				if( this.atmosphericPressure != value ) {
					ValidateProperty( "AtmosphericPressure", value );

					this.atmosphericPressure = value;
					RaisePropertyChanged( "AtmosphericPressure" );
				}
			}
		}

		/// <summary>
		/// 温度の単位。
		/// </summary>
		public UnitTemperatureTypes UnitTemperature
		{
			get
			{
				return this.unitTemperature;
			}
			set
			{
				if( this.unitTemperature != value ) {
					ValidateProperty( "UnitTemperature", value );

					this.unitTemperature = value;
					RaisePropertyChanged( "UnitTemperature" );
				}
			}
		}

		/// <summary>
		/// 風量の単位。
		/// </summary>
		public UnitAirAlowTypes UnitAirflow
		{
			get
			{
				return this.unitAirflow;
			}
			set
			{
				if( this.unitAirflow != value ) {
					ValidateProperty( "UnitAirflow", value );

					this.unitAirflow = value;
					RaisePropertyChanged( "UnitAirflow" );
				}
			}
		}

		/// <summary>
		/// エンタルピの単位。
		/// </summary>
		public UnitEnthalpyTypes UnitEnthalpy
		{
			get
			{
				return this.unitEnthalpy;
			}
			set
			{
				if( this.unitEnthalpy != value ) {
					ValidateProperty( "UnitEnthalpy", value );

					this.unitEnthalpy = value;
					RaisePropertyChanged( "UnitEnthalpy" );
				}
			}
		}


		/// <summary>
		/// 空調図の画像バイナリ。
		/// </summary>
		public byte[]	PsychrometricImage
		{
			get
			{
				return this.psychrometricImage;
			}
			set
			{
				// Arrays are compared by reference: a new array with identical bytes still
				// notifies, whereas editing the existing array in place raises nothing.
				if( this.psychrometricImage != value ) {
					ValidateProperty( "PsychrometricImage", value );

					this.psychrometricImage = value;
					RaisePropertyChanged( "PsychrometricImage" );
				}
			}
		}
	}
}
