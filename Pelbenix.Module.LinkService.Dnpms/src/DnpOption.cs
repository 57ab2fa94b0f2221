/*
 * Process-wide singleton, created lazily on first access, that holds one settable ushort address
 * number initialised to 1.
 */
using System;

namespace Pelbenix.Module.LinkService.Dnpms
{
    public sealed class DnpOption
    {
        private static readonly Lazy<DnpOption> Lazy = new Lazy<DnpOption>(() => new DnpOption());

        public static DnpOption Instance => Lazy.Value;

        private DnpOption()
        {
            ServerDnpAddrNo = 1;
        }

        public ushort ServerDnpAddrNo { get; set; }
    }
}
