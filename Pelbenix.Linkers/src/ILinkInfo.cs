/*
 * Describes a link's name, transport and bind mode, plus a settable auto-bind flag.
 */
namespace Pelbenix.Linkers
{
    public interface ILinkInfo
    {
        string LinkerName { get; }
        LinkerType LinkerType { get; }
        BindType BindType { get; }
        bool IsAutoBind { get; set; }

        string ToShortString();
        string ShortBindInfo { get; }
    }
}
