/*
 * Transport contract driven by Linker and Listener. Binding opens the transport, Read and Write
 * start asynchronous I/O whose results go to the object given through SetLinker or SetListener,
 * and Close releases it.
 */
using Pelbenix.Linkers.LinkInfos;

namespace Pelbenix.Linkers
{
    interface IChannel
    {
        ILinkInfo LinkInfo { get; }
        bool IsBound { get; }
        void Binding();
        void Write(IWriteMessage msg);
        void Read(IReadMessage msg);
        void SetLinker(Linker linker);
        void SetListener(Listener listener);
        void Close();
        string Keyword { get; }
        string ShortKeyword { get; }
        string ToShortString();
    }
}
