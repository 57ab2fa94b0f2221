using System;

namespace Pelbenix.Linkers
{
    /// <summary>
    /// Raised when a value of a link definition (protocol, address, port...) cannot be parsed.
    /// </summary>
    public class LinkerParsingException : Exception
    {
        public LinkerParsingException(string message, string value)
            : base(string.Format("{0} : {1}", message, value))
        {
        }
    }
}
