/*
 * Holds the head and tail byte values and a minimum size constant for the module.
 */
namespace Pelbenix.Module.LinkService.Bds.Model
{
    public static class BdsConst
    {
        public const byte Head = 0xFD;
        public const byte Tail = 0xFB;
        public const int MinSize = 8;
    }
}
