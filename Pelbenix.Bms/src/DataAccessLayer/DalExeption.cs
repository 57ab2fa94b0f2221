/*
 * Defines a serializable data-access exception with the usual constructors, plus a static helper
 * that always throws it and wraps an inner exception when one is given.
 */
using System;
using System.Runtime.Serialization;

namespace Pelbenix.Bms.DataAccessLayer
{
    [Serializable]
    public class DalExeption : Exception
    {
        public DalExeption()
        {
        }

        public DalExeption(string message) : base(message)
        {
        }

        public DalExeption(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data.
        /// </summary>
        protected DalExeption(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Never returns normally; both branches throw.
        /// </summary>
        public static void HandleExcpetion(string message, Exception innerException = null)
        {
            // With no inner exception, the message-only constructor leaves InnerException null.
            if (innerException == null)
            {
                throw new DalExeption(message);
            }
            else
            {
                throw new DalExeption(message,innerException);
            }
        }
    }


}
