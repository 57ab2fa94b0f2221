/*
 * Contract for registering linkers with a service and removing them again.
 */
namespace Pelbenix.Linkers
{
    public interface ILinkService
    {
        void Add(ILinker linker);

        void Remove(ILinker linker);
    }
}
