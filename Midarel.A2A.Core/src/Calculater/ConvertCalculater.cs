using Midarel.A2A.Models;

namespace Midarel.A2A.Calculater
{
	/// <summary>
	/// 単位換算クラス。
	/// 保存値 (℃、m³/h、kJ/kg) と、<see cref="PsychrometricSetting"/> で選ばれた表示単位との間で換算します。
	/// </summary>
	public class ConvertCalculater
	{
		/// <summary>
		/// 1 CFM (ft³/min) を m³/h で表した値 (0.3048³ × 60)。
		/// </summary>
		private const double CubicMeterPerHourOfCfm	= 0.028316846592 * 60;

		/// <summary>
		/// 1 Btu/lb を kJ/kg で表した値。
		/// </summary>
		private const double KjPerKgOfBtuPerLb		= 2.326;

		private readonly IUserSetting	userSetting;


		/// <summary>
		/// Create an instance of <see cref="ConvertCalculater"/>.
		/// </summary>
		/// <param name="userSetting">単位を持つユーザー設定。</param>
		public ConvertCalculater(IUserSetting userSetting)
		{
			this.userSetting = userSetting;
		}


		/// <summary>
		/// 温度 (℃) を表示単位に換算します。
		/// </summary>
		public double TemperatureFromC(double temperature)
		{
			if( this.userSetting.PsychrometricSetting.UnitTemperature == UnitTemperatureTypes.Fahrenheit ) {
				return temperature * 9 / 5 + 32;
			}
			return temperature;
		}

		/// <summary>
		/// 表示単位の温度を ℃ に換算します。
		/// </summary>
		public double TemperatureToC(double temperature)
		{
			if( this.userSetting.PsychrometricSetting.UnitTemperature == UnitTemperatureTypes.Fahrenheit ) {
				return ( temperature - 32 ) * 5 / 9;
			}
			return temperature;
		}

		/// <summary>
		/// 風量 (m³/h) を表示単位に換算します。
		/// </summary>
		public double AirflowFromM(double airflow)
		{
			if( this.userSetting.PsychrometricSetting.UnitAirflow == UnitAirAlowTypes.Feet ) {
				return airflow / CubicMeterPerHourOfCfm;
			}
			return airflow;
		}

		/// <summary>
		/// 表示単位の風量を m³/h に換算します。
		/// </summary>
		public double AirflowToM(double airflow)
		{
			if( this.userSetting.PsychrometricSetting.UnitAirflow == UnitAirAlowTypes.Feet ) {
				return airflow * CubicMeterPerHourOfCfm;
			}
			return airflow;
		}

		/// <summary>
		/// エンタルピ (kJ/kg) を表示単位に換算します。
		/// </summary>
		public double EnthalpyFromJ(double enthalpy)
		{
			if( this.userSetting.PsychrometricSetting.UnitEnthalpy == UnitEnthalpyTypes.BTU ) {
				return enthalpy / KjPerKgOfBtuPerLb;
			}
			return enthalpy;
		}

		/// <summary>
		/// 表示単位のエンタルピを kJ/kg に換算します。
		/// </summary>
		public double EnthalpyToJ(double enthalpy)
		{
			if( this.userSetting.PsychrometricSetting.UnitEnthalpy == UnitEnthalpyTypes.BTU ) {
				return enthalpy * KjPerKgOfBtuPerLb;
			}
			return enthalpy;
		}
	}
}
