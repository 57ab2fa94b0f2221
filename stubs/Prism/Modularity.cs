// Stand-in for Prism 4's IModule, written from this project's calls.
namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>A module: registers its types and views when initialised.</summary>
    public interface IModule
    {
        void Initialize();
    }
}
