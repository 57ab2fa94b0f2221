/*
 * Holds the inputs for a single selection: frequency and supply, the chosen model, supply airflow,
 * return and outdoor air conditions, external static pressure and heater capacity. Each readable
 * property validates and notifies through DomainObject on change. UpdateSetting is write-only and
 * exists only to raise a notification.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

using Midarel.A2A.Framework;

namespace Midarel.A2A.Models {
	/// <summary>
	/// 選定の値を保持する構造体です。
	/// </summary>
	public class SelectionData : DomainObject
	{
		#region DEFIN

		private FrequencyTypes		frequency;			// 周波数、電源
		private SelectModelData		selectModel;		// 型式データ
		private int					totalSupplyAir;		// 給気送風量
		private double				returnAirDryBulbTemperature;	// 還気乾球温度
		private double				returnAirRelativeHumidity;		// 還気相対湿度
		private double				outdoorAirDryBulbTemperature;	// 外気乾球温度
		private double				outdoorAirRelativeHumidity;		// 外気相対湿度
		private int					outdoorAirExternalStaticPressure;	// 外気外部静圧
		private int					inletHeater;	// 取入ヒータ容量

		#endregion

		#region CREATOR

		/// <summary>
		/// Create an instance of <see cref="SelectionData"/>.
		/// </summary>
		public SelectionData()
		{
			// Except frequency and return-air temperature, every field keeps its default: numbers
			// at 0 and SelectModel null.
			this.frequency = FrequencyTypes.Type50Hz220V;
			// The float literal 5f widens to exactly 5.0 in the double field.
			this.returnAirDryBulbTemperature = 5f;
		}

		#endregion

		#region ACCESSOR

		/// <summary>
		/// 周波数／電源。
		/// </summary>
		public FrequencyTypes Frequency
		{
			get
			{
				return this.frequency;
			}
			set
			{
				if (this.frequency != value)
				{
					ValidateProperty("Frequency", value);

					this.frequency = value;
					RaisePropertyChanged("Frequency");
				}
			}
		}

		/// <summary>
		/// 選定した型式のデータ。
		/// </summary>
		public SelectModelData SelectModel
		{
			get
			{
				return this.selectModel;
			}
			set
			{
				// SelectModelData does not override equality, so this compares instances: a new
				// object with the same ID still notifies, and edits to the current object's own
				// properties raise nothing here.
				if (this.selectModel != value)
				{
					ValidateProperty("SelectModel", value);

					this.selectModel = value;
					RaisePropertyChanged("SelectModel");
				}
			}
		}

		/// <summary>
		/// 給気送風量。
		/// </summary>
		public int TotalSupplyAir
		{
			get
			{
				return this.totalSupplyAir;
			}
			set
			{
				// Integer airflow comparison is exact; re-assigning the current value raises
				// nothing.
				if (this.totalSupplyAir != value)
				{
					ValidateProperty("TotalSupplyAir", value);

					this.totalSupplyAir = value;
					RaisePropertyChanged("TotalSupplyAir");
				}
			}
		}

		/// <summary>
		/// 還気乾球温度。
		/// </summary>
		public double ReturnAirDryBulbTemperature
		{
			get
			{
				return this.returnAirDryBulbTemperature;
			}
			set
			{
				if (this.returnAirDryBulbTemperature != value)
				{
					ValidateProperty("ReturnAirDryBulbTemperature", value);

					this.returnAirDryBulbTemperature = value;
					RaisePropertyChanged("ReturnAirDryBulbTemperature");
				}
			}
		}

		/// <summary>
		/// 還気相対湿度。
		/// </summary>
		public double ReturnAirRelativeHumidity
		{
			get
			{
				return this.returnAirRelativeHumidity;
			}
			set
			{
				if (this.returnAirRelativeHumidity != value)
				{
					ValidateProperty("ReturnAirRelativeHumidity", value);

					this.returnAirRelativeHumidity = value;
					RaisePropertyChanged("ReturnAirRelativeHumidity");
				}
			}
		}

		/// <summary>
		/// 外気乾球温度。
		/// </summary>
		public double OutdoorAirDryBulbTemperature
		{
			get
			{
				return this.outdoorAirDryBulbTemperature;
			}
			set
			{
				if (this.outdoorAirDryBulbTemperature != value)
				{
					ValidateProperty("OutdoorAirDryBulbTemperature", value);

					this.outdoorAirDryBulbTemperature = value;
					RaisePropertyChanged("OutdoorAirDryBulbTemperature");
				}
			}
		}

		/// <summary>
		/// 外気相対湿度。
		/// </summary>
		public double OutdoorAirRelativeHumidity
		{
			get
			{
				return this.outdoorAirRelativeHumidity;
			}
			set
			{
				if (this.outdoorAirRelativeHumidity != value)
				{
					ValidateProperty("OutdoorAirRelativeHumidity", value);

					this.outdoorAirRelativeHumidity = value;
					RaisePropertyChanged("OutdoorAirRelativeHumidity");
				}
			}
		}

		/// <summary>
		/// 外気外部静圧。
		/// </summary>
		public int OutdoorAirExternalStaticPressure
		{
			get
			{
				return this.outdoorAirExternalStaticPressure;
			}
			set
			{
				// Static pressure and heater capacity are integers, so fractional values must be
				// rounded by the caller before assignment.
				if (this.outdoorAirExternalStaticPressure != value)
				{
					ValidateProperty("OutdoorAirExternalStaticPressure", value);

					this.outdoorAirExternalStaticPressure = value;
					RaisePropertyChanged("OutdoorAirExternalStaticPressure");
				}
			}
		}

		/// <summary>
		/// 取入ヒータ容量。
		/// </summary>
		public int InletHeater
		{
			get
			{
				return this.inletHeater;
			}
			set
			{
				if (this.inletHeater != value)
				{
					ValidateProperty("InletHeater", value);

					this.inletHeater = value;
					RaisePropertyChanged("InletHeater");
				}
			}
		}

		/// <summary>
		/// 更新設定の送信。
		/// </summary>
		public bool UpdateSetting
		{
			// There is no getter and no stored value: each assignment of true raises
			// UpdateSetting, even repeatedly, with no validation, and false is ignored.
			set
			{
				if (value)
				{
					RaisePropertyChanged("UpdateSetting");
				}
			}
		}

		#endregion
	}
}
