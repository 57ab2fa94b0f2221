using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Midarel.A2A.Framework
{
	/// <summary>
	/// モデルの基底クラス。プロパティの変更通知と、DataAnnotations 属性による検証を行います。
	/// </summary>
	/// <remarks>
	/// Public state is only HasErrors (read-only) and the two events, so the XML form of the
	/// derived models is unchanged.
	/// </remarks>
	public abstract class DomainObject : INotifyPropertyChanged, INotifyDataErrorInfo
	{
		private readonly ErrorsContainer<ValidationResult> errorsContainer;

		/// <summary>
		/// Create an instance of <see cref="DomainObject"/>.
		/// </summary>
		protected DomainObject()
		{
			this.errorsContainer = new ErrorsContainer<ValidationResult>( RaiseErrorsChanged );
		}

		/// <summary>
		/// プロパティ値が変更されたときに発生します。
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// 検証エラーが変わったときに発生します。
		/// </summary>
		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		/// <summary>
		/// 検証エラーがあるかどうか。
		/// </summary>
		public bool HasErrors
		{
			get
			{
				return this.errorsContainer.HasErrors;
			}
		}

		/// <summary>
		/// プロパティの検証エラーを取得します。
		/// </summary>
		/// <param name="propertyName">プロパティ名。null または空文字でエンティティのエラー。</param>
		/// <returns>検証エラー (<see cref="ValidationResult"/>)。</returns>
		public IEnumerable GetErrors(string propertyName)
		{
			return this.errorsContainer.GetErrors( propertyName );
		}

		/// <summary>
		/// プロパティの属性で値を検証し、結果をエラーとして保持します。値の設定は妨げません。
		/// </summary>
		/// <param name="propertyName">プロパティ名。</param>
		/// <param name="value">検証する値。</param>
		protected void ValidateProperty(string propertyName, object value)
		{
			List<ValidationResult>	results = new List<ValidationResult>();
			ValidationContext		context = new ValidationContext( this, null, null ) { MemberName = propertyName };

			Validator.TryValidateProperty( value, context, results );
			this.errorsContainer.SetErrors( propertyName, results );
		}

		/// <summary>
		/// <see cref="PropertyChanged"/> を発生させます。
		/// </summary>
		/// <param name="propertyName">プロパティ名。</param>
		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler	handler = this.PropertyChanged;

			if( handler != null ) {
				handler( this, new PropertyChangedEventArgs( propertyName ) );
			}
		}

		/// <summary>
		/// <see cref="ErrorsChanged"/> を発生させます。
		/// </summary>
		/// <param name="propertyName">プロパティ名。</param>
		protected void RaiseErrorsChanged(string propertyName)
		{
			EventHandler<DataErrorsChangedEventArgs>	handler = this.ErrorsChanged;

			if( handler != null ) {
				handler( this, new DataErrorsChangedEventArgs( propertyName ) );
			}
		}
	}
}
