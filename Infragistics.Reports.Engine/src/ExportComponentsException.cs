/*
 * Serializable exception derived straight from Exception rather than from the engine's exception
 * types; each constructor only forwards its arguments to the matching base constructor.
 */
namespace Infragistics.Reports.Engine
{
    using System;

    [Serializable]
    public class ExportComponentsException : Exception
    {
        public ExportComponentsException()
            : base()
        {
            /* Do Nothing */
        }

        public ExportComponentsException(string message)
            : base(message)
        {
            /* Do Nothing */
        }

        public ExportComponentsException(string message, Exception exception)
            : base(message, exception)
        {
            /* Do Nothing */
        }

        /// <summary>
        /// Serialization constructor, used to rebuild an instance from SerializationInfo.
        /// </summary>
        protected ExportComponentsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            /* Do Nothing */
        }
    }
}
