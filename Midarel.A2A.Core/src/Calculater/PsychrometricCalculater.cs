using System;

using Midarel.A2A.Models;

namespace Midarel.A2A.Calculater
{
	/// <summary>
	/// 湿り空気の計算クラス。温度は ℃、相対湿度は %、大気圧は <see cref="PsychrometricSetting.AtmosphericPressure"/> (Pa)。
	/// </summary>
	public class PsychrometricCalculater
	{
		private readonly IUserSetting	userSetting;


		/// <summary>
		/// Create an instance of <see cref="PsychrometricCalculater"/>.
		/// </summary>
		/// <param name="userSetting">大気圧を持つユーザー設定。</param>
		public PsychrometricCalculater(IUserSetting userSetting)
		{
			this.userSetting = userSetting;
		}


		/// <summary>
		/// 乾球温度と相対湿度から、絶対湿度 (kg/kg(DA)) を求めます。
		/// </summary>
		/// <param name="dryBulbTemperature">乾球温度 (℃)。</param>
		/// <param name="relativeHumidity">相対湿度 (%)。</param>
		/// <returns>絶対湿度 (kg/kg(DA))。</returns>
		public double GetAbsoluteHumidityFromRelativeHumidity(double dryBulbTemperature, double relativeHumidity)
		{
			double	vaporPressure	= GetSaturationVaporPressure( dryBulbTemperature ) * relativeHumidity / 100;
			return 0.621945 * vaporPressure / ( this.userSetting.PsychrometricSetting.AtmosphericPressure - vaporPressure );
		}

		/// <summary>
		/// 乾球温度と比エンタルピ (kJ/kg(DA)) から、絶対湿度 (kg/kg(DA)) を求めます。
		/// </summary>
		/// <param name="dryBulbTemperature">乾球温度 (℃)。</param>
		/// <param name="enthalpy">比エンタルピ (kJ/kg(DA))。</param>
		/// <returns>絶対湿度 (kg/kg(DA))。</returns>
		public double GetAbsoluteHumidityFromEnthalpy(double dryBulbTemperature, double enthalpy)
		{
			return ( enthalpy - 1.006 * dryBulbTemperature ) / ( 2501 + 1.86 * dryBulbTemperature );
		}

		/// <summary>
		/// 乾球温度と相対湿度から、湿り空気の比エンタルピ (kJ/kg(DA)) を求めます。
		/// </summary>
		/// <param name="dryBulbTemperature">乾球温度 (℃)。</param>
		/// <param name="relativeHumidity">相対湿度 (%)。</param>
		/// <returns>比エンタルピ (kJ/kg(DA))。</returns>
		public double GetMoistAirEnthalpyFromRelativeHumidity(double dryBulbTemperature, double relativeHumidity)
		{
			double	vaporPressure	= GetSaturationVaporPressure( dryBulbTemperature ) * relativeHumidity / 100;
			double	humidityRatio	= 0.621945 * vaporPressure / ( this.userSetting.PsychrometricSetting.AtmosphericPressure - vaporPressure );

			// h = 1.006 t + W (2501 + 1.86 t)
			return 1.006 * dryBulbTemperature + humidityRatio * ( 2501 + 1.86 * dryBulbTemperature );
		}

		/// <summary>
		/// 飽和水蒸気圧 (Pa)。Hyland-Wexler の式 (ASHRAE Handbook Fundamentals 2009, 1 章 式 5 (氷面, 0 ℃ 未満) と 式 6 (水面))。
		/// </summary>
		/// <param name="dryBulbTemperature">乾球温度 (℃)。</param>
		/// <returns>飽和水蒸気圧 (Pa)。</returns>
		public double GetSaturationVaporPressure(double dryBulbTemperature)
		{
			double	t	= dryBulbTemperature + 273.15;

			if( dryBulbTemperature < 0 ) {
				return Math.Exp( -5.6745359E+03 / t + 6.3925247E+00 - 9.6778430E-03 * t + 6.2215701E-07 * t * t
								+ 2.0747825E-09 * t * t * t - 9.4840240E-13 * t * t * t * t + 4.1635019E+00 * Math.Log( t ) );
			}
			return Math.Exp( -5.8002206E+03 / t + 1.3914993E+00 - 4.8640239E-02 * t + 4.1764768E-05 * t * t
							- 1.4452093E-08 * t * t * t + 6.5459673E+00 * Math.Log( t ) );
		}
	}
}
