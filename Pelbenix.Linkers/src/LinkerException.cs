using System;

namespace Pelbenix.Linkers
{
    /// <summary>
    /// Raised when a linker or listener cannot be found, created or reused.
    /// </summary>
    public class LinkerException : Exception
    {
        public LinkerException(string message) : base(message)
        {
        }

        protected LinkerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
