using System;

namespace Pelbenix.Linkers
{
    /// <summary>
    /// Raised when a link definition cannot be registered or a configuration file cannot be loaded.
    /// </summary>
    public class LinkerRegistException : LinkerException
    {
        public LinkerRegistException(string message) : base(message)
        {
        }

        public LinkerRegistException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
