using System;
using System.Runtime.Serialization;
using System.Security;

namespace Infragistics.Reports.Engine.Data
{
    /// <summary>
    /// Executed when some query parameter is missing
    /// </summary>
    [Serializable]
    public class MissingSqlParameterException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MissingSqlParameterException"/> class.
        /// </summary>
        public MissingSqlParameterException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingSqlParameterException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// 	<paramref name="message"/> is null. </exception>
        public MissingSqlParameterException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="MissingSqlParameterException"/> class.
        /// </summary>
        /// <param name="message">A message that explains the reason for the exception.</param>
        /// <param name="exception">The exception that is the cause of the current exception.</param>
        public MissingSqlParameterException(string message, Exception exception)
            : base(message, exception)
        {
        }

        /// <summary>
        /// Parameter name.
        /// </summary>
        internal string ParameterName { get; set; }

        /// <summary>
        /// Required for deserialising across boundaries; ParameterName is not serialised and is
        /// lost.
        /// </summary>
        protected MissingSqlParameterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Only defers to the base, so ParameterName is not written into the serialised data.
        /// </summary>
        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
