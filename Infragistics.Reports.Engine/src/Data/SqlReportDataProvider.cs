using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

using Infragistics.Reports.Engine.Data;

namespace Infragistics.Reports.Engine.Data
{
    /// <summary>
    /// Runs an SqlDataSource query and exposes the rows as an enumerable along with their field
    /// info.
    /// </summary>
    internal class SqlReportDataProvider : IReportDataProvider
    {
        private readonly SqlDataSource _sqlDataSource;

        /// <summary>
        /// The sql parameters.
        /// </summary>
        private readonly IDictionary<string, object> _parameterValues;

        /// <summary>
        /// The report parameters. Not possible to read them from DataSource as delegates are not exposed.
        /// </summary>
        private readonly IDictionary<string, object> _reportParameterValues;

        /// <summary>
        /// Optional; when null, a connection is built from the data source's provider and
        /// connection string.
        /// </summary>
        private readonly IReportDbConnectionProvider _dbConnectionProvider;


        /// <summary>
        /// Initializes a new instance of the <see cref="SqlReportDataProvider"/> class.
        /// </summary>
        /// <param name="sqlDataSource">The sql data source.</param>
        /// <param name="parameterValues">The parameter values.</param>
        public SqlReportDataProvider(SqlDataSource sqlDataSource, IDictionary<string, object> parameterValues)
        {
            _sqlDataSource = sqlDataSource;
            _parameterValues = parameterValues;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlReportDataProvider"/> class.
        /// </summary>
        /// <param name="sqlDataSource">The sql data source.</param>
        /// <param name="parameterValues">The parameter values.</param>
        /// <param name="reportParameterValues">The report parameters values.</param>
        /// <param name="dbConnectionProvider">An instance of the <see cref="IReportDbConnectionProvider"/> interface.</param>
        public SqlReportDataProvider(SqlDataSource sqlDataSource, IDictionary<string, object> parameterValues, IDictionary<string, object> reportParameterValues, IReportDbConnectionProvider dbConnectionProvider)
        {
            _sqlDataSource = sqlDataSource;
            _parameterValues = parameterValues;
            _reportParameterValues = reportParameterValues;
            _dbConnectionProvider = dbConnectionProvider;
        }

        /// <summary>
        /// Executes this data source.
        /// </summary>
        /// <returns></returns>
        public IEnumerable Execute()
        {
            try
            {
                // The reader's connection is closed once the query completes, so BuildEnumerable's
                // result must not rely on the reader staying open afterwards.
                return QueryHelper.RunQuery(_sqlDataSource.DataProvider, _sqlDataSource.ConnectionString, _sqlDataSource.Query, _parameterValues, BuildEnumerable, CustomDbConnection);
            }
            catch (MissingSqlParameterException ex)
            {
                throw new InternalEngineException(SR.MissingSqlParameterErrorMsg(ex.ParameterName, _sqlDataSource.Name));
            }
        }

        /// <summary>
        /// Executes the specified records to fetch.
        /// </summary>
        /// <param name="recordsToFetch">The records to fetch.</param>
        /// <returns></returns>
        public IEnumerable Execute(long recordsToFetch)
        {
            try
            {
                // The preview path passes no parameter values, so query parameters are bound to
                // DBNull, and no custom connection is used.
                return QueryHelper.RunQuery(_sqlDataSource.DataProvider, _sqlDataSource.ConnectionString, _sqlDataSource.Query, null, recordsToFetch, BuildEnumerable, null);
            }
            catch (MissingSqlParameterException ex)
            {
                throw new InternalEngineException(SR.MissingSqlParameterErrorMsg(ex.ParameterName, _sqlDataSource.Name));
            }
            catch (ConnectionStringNotFoundException)
            {
                throw new InternalEngineException(SR.ConnectionNotFoundErrorMsg(_sqlDataSource.Name));
            }
        }

        /// <summary>
        /// Gets the parameter names in query.
        /// </summary>
        /// <value>The parameter names in query.</value>
        public IEnumerable<string> ParameterNamesInQuery
        {
            get { return QueryHelper.GetParameterNamesInQuery(_sqlDataSource.DataProvider, _sqlDataSource.Query.CommandText); }
        }

        /// <summary>
        /// Gets the field collection.
        /// </summary>
        /// <value>The field collection.</value>
        public DataItemTypeInfo ItemInfo { get; private set; }

        private IEnumerable BuildEnumerable(DbDataReader reader)
        {
            var dbDataReaderToEnumerable = new DbDataReaderToEnumerable(reader);
            // ItemInfo is only set once a query has run; before that it is null.
            ItemInfo = dbDataReaderToEnumerable.ItemInfo;
            return dbDataReaderToEnumerable.GetEnumerable();
        }

        private IEnumerable BuildEnumerable(DbDataReader reader, long recordsToFetch)
        {
            var dbDataReaderToEnumerable = new DbDataReaderToEnumerable(reader);
            ItemInfo = dbDataReaderToEnumerable.ItemInfo;
            return dbDataReaderToEnumerable.GetEnumerable(recordsToFetch);
        }

        /// <summary>
        /// Asked for per execution using the data source name and the current report parameter
        /// values.
        /// </summary>
        private DbConnection CustomDbConnection
        {
            get
            {
                if (_dbConnectionProvider != null)
                {
                    var name = _sqlDataSource.Name;
                    return _dbConnectionProvider.GetConnection(name, ReportParametersDictionary);
                }
                return null;
            }
        }

        /// <summary>
        /// Builds a fresh copy on every read; changes to it do not reach the stored values.
        /// </summary>
        private IDictionary<string, ParameterValue> ReportParametersDictionary
        {
            get
            {

                var newDictionary = new Dictionary<string, ParameterValue>();
                if (_reportParameterValues != null)
                {
                    foreach (var keyValuePair in _reportParameterValues)
                    {
                        var parameterValue = new ParameterValue { Name = keyValuePair.Key, Value = keyValuePair.Value };
                        newDictionary.Add(keyValuePair.Key, parameterValue);
                    }
                }
                return newDictionary;
            }
        }
    }
}
