using System;
using System.Collections;
using System.ComponentModel;

namespace Midarel.A2A.Framework
{
    /// <summary>
    /// <para>Notifies clients that the entity has errors.</para>
    /// </summary>
    public interface INotifyDataErrorInfo
    {
        #region Public Properties
        /// <summary>
        /// <para>Gets a value that indicates whether the entity has validation errors.</para>
        /// </summary>
        bool HasErrors { get; }

        #endregion

        #region Public Events
        /// <summary>
        /// <para>Occurs when the validation errors have changed for a property or for the entire entity.</para>
        /// </summary>
        event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        #endregion

        #region Public Methods
        /// <summary>
        /// <para>Gets the validation errors for a specified property or for the entire entity.</para>
        /// </summary>
        /// <param name="propertyName">Name of the property to retrieve validation errors for; or <b>null</b> or <see cref="string.Empty"/> to retrieve entity-level errors.</param>
        /// <returns>
        /// <para>The validation errors for the property or entity.</para>
        /// </returns>
        IEnumerable GetErrors(string propertyName);

        #endregion
    }
}
