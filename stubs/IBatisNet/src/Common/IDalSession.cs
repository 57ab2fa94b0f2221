// Stand-in for the IBatisNet library (IBatisNet.Common), written from this project's calls.
using System;

namespace IBatisNet.Common
{
    /// <summary>
    /// A transaction opened by ISqlMapper.BeginTransaction. Complete commits; Dispose without
    /// Complete rolls back. Either way Dispose closes the connection.
    /// </summary>
    public interface IDalSession : IDisposable
    {
        void Complete();
    }
}
