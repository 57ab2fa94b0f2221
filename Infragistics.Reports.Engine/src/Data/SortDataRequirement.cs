namespace Infragistics.Reports.Engine.Data
{
    /// <summary>
    /// Represents the sorting data requirement.
    /// </summary>
    internal class SortDataRequirement : ISortDataRequirement
    {
        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        /// <value>The expression.</value>
        public Expressions.Expression Expression
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is desc.
        /// </summary>
        /// <value><c>true</c> if this instance is desc; otherwise, <c>false</c>.</value>
        public bool IsDesc
        {
            get;
            set;
        }
    }
}
