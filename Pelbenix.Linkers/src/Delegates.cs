/*
 * Callback signatures a linker raises on link state changes and on completed reads or writes.
 */
namespace Pelbenix.Linkers.Delegates
{
    public delegate void LinkHandler(ILinker linker);
    public delegate void MsgReadedHandler(ILinker linker, IReadMessage readMsg);
    public delegate void MsgWritedHandler(ILinker linker, IWriteMessage writeMsg);
}
