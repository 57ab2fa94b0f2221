/*
 * Mutable value pair mapping a Guid and an integer key to a Guid.
 */
namespace Pelbenix.Bms.Domain
{
    using System;

    public struct GuidNoGuidMap
    {
        public Guid    KeyGuid;
        public int     KeyNo;
        public Guid    Value;
    }
}
