using System.Threading;

namespace Pelbenix.Linkers.Atomic
{
    /// <summary>
    /// Boolean flag read and swapped atomically, used as a one-owner gate (bound, enabled,
    /// connecting) by the channels, linkers and proxies.
    /// </summary>
    public class AtomicBoolean
    {
        private int _value;

        public AtomicBoolean() : this(false)
        {
        }

        public AtomicBoolean(bool value)
        {
            _value = value ? 1 : 0;
        }

        public bool Value => Volatile.Read(ref _value) != 0;

        public void SetValue(bool value)
        {
            Interlocked.Exchange(ref _value, value ? 1 : 0);
        }

        /// <summary>
        /// Sets update only when the current value equals expected; returns true if it did.
        /// </summary>
        public bool CompareAndSet(bool expected, bool update)
        {
            int e = expected ? 1 : 0;
            return Interlocked.CompareExchange(ref _value, update ? 1 : 0, e) == e;
        }
    }
}
