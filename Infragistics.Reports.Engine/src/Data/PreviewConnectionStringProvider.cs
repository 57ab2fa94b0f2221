using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Infragistics.Reports.Engine.Data
{
    /// <summary>
    /// This class is used only for running reports in preview.
    /// </summary>
    [EngineService(typeof(IConnectionStringProvider), EngineMode.Preview)]
    internal class PreviewConnectionStringProvider : IConnectionStringProvider
    {
        /// <summary>
        /// Keyed by connection string name; lookup honours whatever comparer the supplied
        /// dictionary was built with.
        /// </summary>
        private readonly IDictionary<string, ConnectionStringData> _connectionStrings;
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="serviceModel">The service model manager.</param>
        [ImportingConstructor]
        public PreviewConnectionStringProvider(IServiceModelManager serviceModel)
        {
            // Takes the preview service configuration's dictionary as is, so later changes to that
            // dictionary show up here.
            _connectionStrings = serviceModel.GetService<IServiceModelConfiguration, IConnectionStringProvider>().ConnectionStrings;
        }
        /// <summary>
        /// Lets callers supply the name-to-connection map directly instead of resolving it through
        /// the service model.
        /// </summary>
        public PreviewConnectionStringProvider(IDictionary<string, ConnectionStringData> connectionStrings)
        {
            this._connectionStrings = connectionStrings;
        }

        #region IConnectionStringProvider Members

        /// <summary>
        /// Returns the conention string.
        /// </summary>
        /// <param name="connectionString">The name of the connection string.</param>
        /// <param name="location">The connection string location.</param>
        /// <returns><see cref="ConnectionStringData"/> if item is found, null otherwise.</returns>
        public ConnectionStringData GetConnectionString(string connectionString, ConnectionLocation location)
        {
            // The location argument is ignored; only the name decides the result, and an unknown
            // name yields null rather than an exception.
            if (! this._connectionStrings.ContainsKey(connectionString))
            {
                return null;
            }

            return this._connectionStrings[connectionString];
        }

        #endregion
    }
}
