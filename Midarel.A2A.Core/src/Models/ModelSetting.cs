/*
 * Describes one model entry: an ID, a name, an active flag and three prices. Only the flag and the
 * prices go through DomainObject validation and change notification, while ID and Name are plain
 * auto-properties. XmlAttribute places ID and IsUsed on the element rather than as child elements.
 */
using System.ComponentModel;
using System.Xml.Serialization;

using Midarel.A2A.Framework;

namespace Midarel.A2A.Models
{
	/// <summary>
	/// 型式設定値。
	/// </summary>
	public class ModelSetting : DomainObject
	{
		/// <summary>
		/// Backing fields for the notifying properties; ID and Name keep their values in
		/// compiler-generated fields instead.
		/// </summary>
		private bool isUsed;
		private double airToAirPrice;
		private double sensibleHeatExchangerPrice;
		private double conventionalVentilatorPrice;

		/// <summary>
		/// 型式ID。
		/// </summary>
		[XmlAttribute]
		public int ID { get; set; }

		/// <summary>
		/// 型式名。
		/// </summary>
		[DefaultValue("")]
		public string Name { get; set; }

		/// <summary>
		/// アクティブ。
		/// </summary>
		[DefaultValue(false)]
		[XmlAttribute]
		public bool IsUsed
		{
			// XmlSerializer leaves out a member whose value equals its DefaultValue, so an
			// inactive model is written without an IsUsed attribute and reads back as false.
			get
			{
				return this.isUsed;
			}
			set
			{
				// An unchanged value skips both validation and notification.
				if (this.isUsed != value)
				{
					ValidateProperty("IsUsed", value);

					this.isUsed = value;
					RaisePropertyChanged("IsUsed");
				}
			}
		}

		/// <summary>
		/// 全熱交換器単体。
		/// </summary>
		[DefaultValue(0)]
		public double AirToAirPrice
		{
			get
			{
				return this.airToAirPrice;
			}
			set
			{
				// Each price setter applies the same equality check before validating, storing and
				// notifying.
				if (this.airToAirPrice != value)
				{
					ValidateProperty("AirToAirPrice", value);

					this.airToAirPrice = value;
					RaisePropertyChanged("AirToAirPrice");
				}
			}
		}

		/// <summary>
		/// 顕熱交換器単体。
		/// </summary>
		[DefaultValue(0)]
		public double SensibleHeatExchangerPrice
		{
			get
			{
				return this.sensibleHeatExchangerPrice;
			}
			set
			{
				if (this.sensibleHeatExchangerPrice != value)
				{
					ValidateProperty("SensibleHeatExchangerPrice", value);

					this.sensibleHeatExchangerPrice = value;
					RaisePropertyChanged("SensibleHeatExchangerPrice");
				}
			}
		}

		/// <summary>
		/// 在来換気扇。
		/// </summary>
		[DefaultValue(0)]
		public double ConventionalVentilatorPrice
		{
			get
			{
				return this.conventionalVentilatorPrice;
			}
			set
			{
				if (this.conventionalVentilatorPrice != value)
				{
					ValidateProperty("ConventionalVentilatorPrice", value);

					this.conventionalVentilatorPrice = value;
					RaisePropertyChanged("ConventionalVentilatorPrice");
				}
			}
		}
	}
}
