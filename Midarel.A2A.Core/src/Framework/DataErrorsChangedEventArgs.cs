using System;

namespace Midarel.A2A.Framework
{
	/// <summary>
	/// Represents event data for the "DataErrorsChanged" event.
	/// </summary>
	public sealed class DataErrorsChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Set once in the constructor; there is no setter.
		/// </summary>
		private string propertyName;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataErrorsChangedEventArgs"/> class.
		/// </summary>
		/// <param name="propertyName">The name of the property that has errors.</param>
		public DataErrorsChangedEventArgs(string propertyName)
		{
			// Null is stored as given; the container passes String.Empty for entity-level errors.
			this.propertyName = propertyName;
		}

		/// <summary>
		/// Gets the name of the property that has errors.
		/// </summary>
		/// <value>The name of the property that has errors.</value>
		public string PropertyName { get { return propertyName; } }
	}
}
