/*
 * Carries one BDS message: sender and receiver bytes, a serial, a protocol code, the payload, and
 * an optional channel count used by record packets.
 */
namespace Pelbenix.Module.LinkService.Bds.Model
{
    public sealed class BdsPacket
    {
        public int Serial
        {
            get;
            set;
        }

        public byte Sender
        {
            get;
            set;
        }

        public byte Reciver
        {
            get;
            set;
        }

        public byte DataSize
        {
            get;
            set;
        }

        public byte Protocol
        {
            get;
            set;
        }

        public byte[] Data
        {
            get;
            set;
        }

        /// <summary>
        /// When this is null, the processor's record loop compares against null, gets false, and
        /// writes no cells.
        /// </summary>
        public int? ChannelNumber
        {
            get;
            set;
        }

        public byte UnitNo
        {
            get
            {
                // Falls back to Reciver only when Sender is zero; for example, Sender 0 and
                // Reciver 3 give 3.
                return Sender == 0 ? Reciver : Sender;
            }
        }
    }
}
