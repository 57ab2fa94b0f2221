/*
 * Mutable value pair mapping a string key to a Guid kept as a string.
 */
namespace Pelbenix.Bms.Domain
{
    using System;

    public struct StringGuidMap
    {
        public string  Key;
        public string Guid;
    }
}
