using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Midarel.A2A.Framework
{
	/// <summary>
	/// Implementation of a container for entity-level and property-level errors.
	/// </summary>
	public class ErrorsContainer<T>
	{
		private readonly Action<string> raiseErrorsChanged;
		private readonly Dictionary<string, List<T>> validationResults;
		/// <summary>
		/// Shared empty result, so lookups for properties without errors allocate nothing.
		/// </summary>
		private static readonly T[] noErrors = new T[0];

		/// <summary>
		/// Initializes a new instance of the <see cref="ErrorsContainer{T}"/> type.
		/// </summary>
		/// <param name="raiseErrorsChanged">Action to be invoked when errors have changed for a property.</param>
		public ErrorsContainer(Action<string> raiseErrorsChanged)
		{
			if (raiseErrorsChanged == null)
			{
				throw new ArgumentNullException("raiseErrorsChanged");
			}

			this.raiseErrorsChanged = raiseErrorsChanged;
			this.validationResults = new Dictionary<string, List<T>>();
		}

		/// <summary>
		/// Gets a value indicating whether or not this container has errors.
		/// </summary>
		public bool HasErrors
		{
			get
			{
				// True once any key, entity-level or property-level, holds a list; keys with no
				// errors are removed, never kept empty.
				return this.validationResults.Count != 0;
			}
		}

		/// <summary>
		/// Retrieve entity-level or property-level errors from the container.
		/// </summary>
		/// <param name="propertyName">The property to retrieve errors for. Use <c>null</c> or <see cref="String.Empty"/>
		/// to retrieve entity-level errors.</param>
		/// <returns>A sequence of errors.</returns>
		public IEnumerable<T> GetErrors(string propertyName)
		{
			// Null and String.Empty map to one key, the entity-level slot.
			string name = propertyName ?? string.Empty;
			List<T> errors = null;
			if (this.validationResults.TryGetValue(name, out errors))
			{
				// This is the stored list itself, so the caller sees later replacements of it only
				// by calling again.
				return errors;
			}

			return noErrors;
		}

		/// <summary>
		/// Sets the specified validation results for a property in the rule set results set.
		/// If there are existing validation results for the property they are removed before
		/// the new results are added.
		/// </summary>
		/// <param name="propertyName">The property or <c>null</c>/<see cref="String.Empty"/> for
		/// entity-level errors.</param>
		/// <param name="newValidationResults">The validation results to add.</param>
		public void SetErrors(string propertyName, IEnumerable<T> newValidationResults)
		{
			string name = propertyName ?? string.Empty;
			bool previousHasErrs = this.validationResults.ContainsKey(name);
			// Count() enumerates the sequence, which is enumerated again when copied below.
			bool currentHasErrs = newValidationResults != null && newValidationResults.Count() > 0;

			// if previous and new both don't have any errors , don't raise notifications
			if (previousHasErrs || currentHasErrs)
			{
				if (currentHasErrs)
				{
					// Copied into a new list so later changes to the caller's sequence do not
					// alter stored errors.
					this.validationResults[name] = new List<T>(newValidationResults);
					// Raised on every non-empty set, even when the errors are the same as before.
					this.raiseErrorsChanged(name);
				}
				else
				{
					// Removing the key, not storing an empty list, keeps HasErrors accurate.
					this.validationResults.Remove(name);
					this.raiseErrorsChanged(name);
				}
			}
		}
	}
}
