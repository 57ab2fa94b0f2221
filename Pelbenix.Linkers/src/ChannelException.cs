using System;

namespace Pelbenix.Linkers
{
    /// <summary>
    /// Raised by a channel when binding, reading or writing fails.
    /// </summary>
    public class ChannelException : Exception
    {
        public ChannelException(string message) : base(message)
        {
        }

        public ChannelException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
