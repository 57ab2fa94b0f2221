/*
 * Serializable engine exception derived from InternalEngineException; each constructor only passes
 * its arguments on to the matching base constructor.
 */
namespace Infragistics.Reports.Engine.Data
{
    using System;

    [Serializable]
    public class UnknownDataSourceException : InternalEngineException
    {
        public UnknownDataSourceException()
            : base()
        {
            /* Do Nothing */
        }

        public UnknownDataSourceException(string message)
            : base(message)
        {
            /* Do Nothing */
        }

        public UnknownDataSourceException(string message, Exception exception)
            : base(message, exception)
        {
            /* Do Nothing */
        }

        /// <summary>
        /// Serialization constructor, used when an instance is rebuilt from SerializationInfo.
        /// </summary>
        protected UnknownDataSourceException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            /* Do Nothing */
        }
    }
}
