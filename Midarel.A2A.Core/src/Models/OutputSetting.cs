/*
 * Chooses which sections an output contains and where it is written. Four flags, all true by
 * default, go through DomainObject validation and notification. OutputPath is a plain
 * auto-property. IsOutputContain derives from the flags and stores nothing.
 */
using System.ComponentModel.DataAnnotations;

using Midarel.A2A.Framework;

namespace Midarel.A2A.Models
{
	/// <summary>
	/// 出力する内容の設定値。
	/// </summary>
	public class OutputSetting : DomainObject
	{
		/// <summary>
		/// Backing fields for the four section flags.
		/// </summary>
		private	bool	selection;
		private	bool	psychrometricChart;
		private	bool	appearance;
		private	bool	calculation;

		/// <summary>
		/// Create an instance of <see cref="OutputSetting"/>.
		/// </summary>
		public OutputSetting() {
			// A fresh setting asks for every section.
			this.selection			= true;
			this.psychrometricChart	= true;
			this.appearance			= true;
			this.calculation		= true;
		}

		/// <summary>
		/// 選定結果。
		/// </summary>
		[Required]
		public bool Selection {
			get {
				return this.selection;
			}
			set {
				// Re-assigning the current flag value raises no notification.
				if( this.selection != value ) {
					ValidateProperty( "Selection", value );

					this.selection = value;
					RaisePropertyChanged( "Selection" );
				}
			}
		}

		/// <summary>
		/// 空調図。
		/// </summary>
		[Required]
		public bool PsychrometricChart {
			get {
				return this.psychrometricChart;
			}
			set {
				if( this.psychrometricChart != value ) {
					ValidateProperty( "PsychrometricChart", value );

					this.psychrometricChart = value;
					RaisePropertyChanged( "PsychrometricChart" );
				}
			}
		}

		/// <summary>
		/// 外観図。
		/// </summary>
		[Required]
		public bool Appearance {
			get {
				return this.appearance;
			}
			set {
				if( this.appearance != value ) {
					ValidateProperty( "Appearance", value );

					this.appearance = value;
					RaisePropertyChanged( "Appearance" );
				}
			}
		}

		/// <summary>
		/// 算出結果。
		/// </summary>
		[Required]
		public bool Calculation {
			get {
				return this.calculation;
			}
			set {
				if( this.calculation != value ) {
					ValidateProperty( "Calculation", value );

					this.calculation = value;
					RaisePropertyChanged( "Calculation" );
				}
			}
		}


		/// <summary>
		/// 出力ファイルのパス。
		/// </summary>
		public string	OutputPath { get; set; }


		/// <summary>
		/// 出力する内容があるか取得する。
		/// </summary>
		public bool	IsOutputContain
		{
			// No notification is raised under this name when a flag changes, so a listener sees
			// the change only through the flag's own property name.
			get
			{
				// True when at least one flag is set; for example, with all four false it returns
				// false and with only Appearance true it returns true.
				return ( this.Selection || this.PsychrometricChart || this.Calculation || this.Appearance );
			}
		}
	}
}
