/*
 * Holds one message: its data length, its type byte and its payload.
 */
using System;

namespace Pelbenix.Module.LinkService.Ipqms.Model
{
    public sealed class IpqmsPacket
    {
        public int DataSize { get; set; }
        public Byte Protocole { get; set; }
        public Byte[] Data { get; set; }
    }
}
