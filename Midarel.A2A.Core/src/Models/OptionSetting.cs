/*
 * Collects user options: language, the three display units, which fan speeds are enabled, the
 * model list with its selection flags and default values, and a currency symbol. Every property
 * setter checks for a change, then validates, stores and notifies through DomainObject. The
 * constructor enables all fan speeds, gives the model list an empty collection and takes the
 * currency symbol from the current culture.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

using Midarel.A2A.Framework;

namespace Midarel.A2A.Models
{
	/// <summary>
	/// オプションの設定値。
	/// </summary>
	public class OptionSetting : DomainObject
	{
		#region DEFIN

		/// <summary>
		/// No constructor assignment is made to these enum fields, so each starts at its enum's
		/// zero value.
		/// </summary>
		private LanguageTypes		language;
		private UnitTemperatureTypes	unitTemperature;
		private UnitAirAlowTypes	unitAirflow;
		private UnitEnthalpyTypes	unitEnthalpy;

		/// <summary>
		/// All three fan-speed flags are switched on by the constructor.
		/// </summary>
		private bool				fanSpeedExtraHigh;
		private bool				fanSpeedHigh;
		private bool				fanSpeedLow;

		/// <summary>
		/// The remaining model fields other than the list and currency symbol start at false or 0.
		/// </summary>
		private ModelSettingCollection modelList;
		private bool				modelAll;
		private bool				modelExchangerDefaultCheck;
		private double				modelExchangerDefaultValue;
		private bool				modelVentilatorDefaultCheck;
		private double				modelVentilatorDefaultValue;
		private string				modelCurrencySymbol;

		#endregion

		#region CREATOR

		/// <summary>
		/// Create an instance of <see cref="OptionSetting "/>.
		/// </summary>
		public OptionSetting()
		{
			// Enabling every fan speed means no speed is excluded until a user turns one off.
			this.fanSpeedExtraHigh	= true;
			this.fanSpeedHigh		= true;
			this.fanSpeedLow		= true;

			// ModelList is non-null after construction; a null can only arrive through the setter.
			this.modelList			= new ModelSettingCollection();
			// The symbol is read once here, so a later culture change does not alter an existing
			// instance.
			this.modelCurrencySymbol	= CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
		}

		#endregion

		#region ACCESSOR

		/// <summary>
		/// 言語。
		/// </summary>
		[Required]
		public LanguageTypes Language
		{
			get
			{
				return this.language;
			}
			set
			{
				// Enum values compare by their underlying number, so assigning the current value
				// raises nothing.
				if( this.language != value ) {
					ValidateProperty( "Language", value );

					this.language = value;
					RaisePropertyChanged( "Language" );
				}
			}
		}

		/// <summary>
		/// 温度の単位。
		/// </summary>
		[Required]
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
		[Required]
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
		[Required]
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
		/// ファンスピード [超強]。
		/// </summary>
		public bool FanSpeedExtraHigh
		{
			get
			{
				return this.fanSpeedExtraHigh;
			}
			set
			{
				if( this.fanSpeedExtraHigh != value ) {
					ValidateProperty( "FanSpeedExtraHigh", value );

					this.fanSpeedExtraHigh = value;
					RaisePropertyChanged( "FanSpeedExtraHigh" );
				}
			}
		}

		/// <summary>
		/// ファンスピード [強]。
		/// </summary>
		public bool FanSpeedHigh
		{
			get
			{
				return this.fanSpeedHigh;
			}
			set
			{
				if( this.fanSpeedHigh != value ) {
					ValidateProperty( "FanSpeedHigh", value );

					this.fanSpeedHigh = value;
					RaisePropertyChanged( "FanSpeedHigh" );
				}
			}
		}

		/// <summary>
		/// ファンスピード [弱]。
		/// </summary>
		public bool FanSpeedLow
		{
			get
			{
				return this.fanSpeedLow;
			}
			set
			{
				if( this.fanSpeedLow != value ) {
					ValidateProperty( "FanSpeedLow", value );

					this.fanSpeedLow = value;
					RaisePropertyChanged( "FanSpeedLow" );
				}
			}
		}


		/// <summary>
		/// 型式リスト。
		/// </summary>
		public ModelSettingCollection ModelList
		{
			get
			{
				return this.modelList;
			}
			set
			{
				// The collection is compared by reference: assigning a different instance notifies
				// even if its contents match, while adding or removing items in place bypasses
				// this setter and is reported only by the collection's own change events.
				if( this.modelList != value ) {
					ValidateProperty( "ModelList", value );

					this.modelList = value;
					RaisePropertyChanged( "ModelList" );
				}
			}
		}

		/// <summary>
		/// 型式リスト(すべて)。
		/// </summary>
		public bool ModelAll
		{
			get
			{
				return this.modelAll;
			}
			set
			{
				if( this.modelAll != value ) {
					ValidateProperty( "ModelAll", value );

					this.modelAll = value;
					RaisePropertyChanged( "ModelAll" );
				}
			}
		}

		/// <summary>
		/// 熱交換器の型式デフォルトチェック。
		/// </summary>
		public bool ModelExchangerDefaultCheck
		{
			get
			{
				return this.modelExchangerDefaultCheck;
			}
			set
			{
				// The exchanger and ventilator each pair a check flag with a default value; the
				// two are stored and notified independently of each other.
				if( this.modelExchangerDefaultCheck != value ) {
					ValidateProperty( "ModelExchangerDefaultCheck", value );

					this.modelExchangerDefaultCheck = value;
					RaisePropertyChanged( "ModelExchangerDefaultCheck" );
				}
			}
		}

		/// <summary>
		/// 熱交換器の型式デフォルト値。
		/// </summary>
		public double ModelExchangerDefaultValue
		{
			get
			{
				return this.modelExchangerDefaultValue;
			}
			set
			{
				if( this.modelExchangerDefaultValue != value ) {
					ValidateProperty( "ModelExchangerDefaultValue", value );

					this.modelExchangerDefaultValue = value;
					RaisePropertyChanged( "ModelExchangerDefaultValue" );
				}
			}
		}

		/// <summary>
		/// 換気扇の型式デフォルトチェック。
		/// </summary>
		public bool ModelVentilatorDefaultCheck
		{
			get
			{
				return this.modelVentilatorDefaultCheck;
			}
			set
			{
				if( this.modelVentilatorDefaultCheck != value ) {
					ValidateProperty( "ModelVentilatorDefaultCheck", value );

					this.modelVentilatorDefaultCheck = value;
					RaisePropertyChanged( "ModelVentilatorDefaultCheck" );
				}
			}
		}

		/// <summary>
		/// 換気扇の型式デフォルト値。
		/// </summary>
		public double ModelVentilatorDefaultValue
		{
			get
			{
				return this.modelVentilatorDefaultValue;
			}
			set
			{
				if( this.modelVentilatorDefaultValue != value ) {
					ValidateProperty( "ModelVentilatorDefaultValue", value );

					this.modelVentilatorDefaultValue = value;
					RaisePropertyChanged( "ModelVentilatorDefaultValue" );
				}
			}
		}

		/// <summary>
		/// 通貨記号。
		/// </summary>
		public string ModelCurrencySymbol
		{
			get
			{
				return this.modelCurrencySymbol;
			}
			set
			{
				// String != compares contents, so assigning an equal string from another source
				// does not notify.
				if( this.modelCurrencySymbol != value ) {
					ValidateProperty( "ModelCurrencySymbol", value );

					this.modelCurrencySymbol = value;
					RaisePropertyChanged( "ModelCurrencySymbol" );
				}
			}
		}

		#endregion
	}
}
