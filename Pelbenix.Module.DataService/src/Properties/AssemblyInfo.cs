using System.Runtime.CompilerServices;

// The part's own tests (src/Test) use the internal session factories.
[assembly: InternalsVisibleTo("Pelbenix.Module.DataService.Tests")]
