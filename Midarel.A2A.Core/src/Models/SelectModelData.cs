using System;
using System.Xml.Serialization;

namespace Midarel.A2A.Models
{
	/// <summary>
	/// 型式データ。
	/// </summary>
	public class SelectModelData
	{
		/// <summary>
		/// Create an instance of <see cref="SelectModelData"/>.
		/// </summary>
		public SelectModelData()
		{
			// Placeholders: {0} model name, {1} unit count, {2} fan speed; e.g. "A" with 2 units
			// at High gives A x 2Units, "High".
			this.DisplayFormat = "{0} x {1}Units, \"{2}\"";
		}

		/// <summary>
		/// 型式ID。
		/// </summary>
		[XmlAttribute("ID")]
		public int ModelID { get; set; }

		/// <summary>
		/// 型式名称。
		/// </summary>
		[XmlAttribute("Name")]
		public string ModelName { get; set; }

		/// <summary>
		/// ファンスピード。
		/// </summary>
		[XmlAttribute("FanSpeed")]
		public FanSpeedTypes FanSpeed { get; set; }

		/// <summary>
		/// ユニット数。
		/// </summary>
		[XmlAttribute("Units")]
		public int Units { get; set; }

		/// <summary>
		/// 表記のフォーマット。
		/// </summary>
		[XmlIgnore]
		public string DisplayFormat { private get; set; }

		/// <summary>
		/// 表記のファンスピード。
		/// </summary>
		[XmlIgnore]
		public string DisplayFanSpeed { private get; set; }

		/// <summary>
		/// 表記。
		/// </summary>
		[XmlIgnore]
		public string DisplayName
		{
			get
			{
				// Falls back to the enum name when no display fan speed text has been set.
				return	String.Format( this.DisplayFormat,
									   this.ModelName, this.Units,
									   this.DisplayFanSpeed ?? this.FanSpeed.ToString() );
			}
		}
	}
}
