using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Data;

namespace Infragistics.Reports.Engine.Data
{
    ///<summary>
    /// Helper class which, provides methods for execnting Data query on database.
    ///</summary>
    internal static class QueryHelper
    {
        #region Constants

        /// <summary>
        /// Data Provider Constant.
        /// </summary>
        private const string SqlServerDataProvider = "System.Data.SqlClient";
        /// <summary>
        /// Data Provider Constant.
        /// </summary>
        private const string MySqlDataProvider = "MySql.Data.MySqlClient";
        /// <summary>
        /// Data Provider Constant.
        /// </summary>
        private const string OracleDataProvider = "Oracle.DataAccess.Client";
        /// <summary>
        /// Data Provider Constant.
        /// </summary>
        private const string NetOracleDataProvider = "System.Data.OracleClient";
        /// <summary>
        /// Data Provider Constant.
        /// </summary>
        private const string Db2DataProvider = "IBM.Data.DB2";

        /// <summary>
        /// Regexp pattern for SQL Server type parameters in Sql clauses (@Parameter).
        /// </summary>
        private const string SqlServerParameterRegExPattern = @"(?<Parameter>@\w*)";

        /// <summary>
        /// Regexp pattern for Oracle type parameters in Sql clauses (:Parameter).
        /// </summary>
        private const string OracleServerParameterRegExPattern = @"(?<Parameter>:\w*)";

        /// <summary>
        /// Regexp pattern for MySql type parameters in Sql clauses (<Parameter>).
        /// </summary>
        private const string MySqlParameterRegExPattern = @"(?<Parameter>@\w*)";


        /// <summary>
        /// Regexp pattern for strings in Sql clauses ('parameters').
        /// </summary>
        private const string StringRegExPattern = @"(?<String>'([^']|'')*')";

        #endregion // Constants
        /// <summary>
        /// Generate TopN query by given data provider, query and number records.
        /// </summary>
        /// <param name="dataProvider">Data provider string type.</param>
        /// <param name="query">Query string.</param>
        /// <param name="records">Records Max.</param>
        /// <returns>Query string with TopN Clause</returns>
        public static string GetTopNQuery(string dataProvider, string query, long records)
        {
            // Wraps or suffixes the query per provider to cap the row count; e.g. SqlClient with
            // 50 gives "SELECT TOP 50 * FROM (query) SUB". Unknown providers get the query back
            // uncapped.
            switch (dataProvider)
            {
                case SqlServerDataProvider:
                    return string.Format(CultureInfo.InvariantCulture, "SELECT TOP {0} * FROM ({1}) SUB", records, query);
                case MySqlDataProvider:
                    // Appending LIMIT assumes the query does not already end in a LIMIT clause or
                    // a semicolon.
                    return string.Format(CultureInfo.InvariantCulture, "{0} LIMIT {1}", query, records);
                case OracleDataProvider:
                case NetOracleDataProvider:
                    // ROWNUM is applied in an outer select so the inner query's ordering is kept
                    // before rows are counted.
                    return string.Format(CultureInfo.InvariantCulture, "SELECT * FROM ({0}) WHERE ROWNUM <= {1}", query, records);
                case Db2DataProvider:
                    return string.Format(CultureInfo.InvariantCulture, "{0} FETCH FIRST {1} ROWS ONLY OPTIMIZE FOR {1} ROWS", query, records);
                default:
                    return query;
            }
        }


        /// <summary>
        /// Invoke sql action using connection
        /// </summary>
        /// <typeparam name="T">Response type</typeparam>
        /// <param name="dataProvider">Invariant data provider name.</param>
        /// <param name="connectionString">Connection string.</param>
        /// <param name="action">The action.</param>
        /// <returns>Response of action.</returns>
        public static T Run<T>(string dataProvider, string connectionString, Func<DbConnection, T> action)
        {
            // Throws if the invariant provider name is not registered, before any connection is
            // created.
            DbProviderFactory dataProviderFactory = DbProviderFactories.GetFactory(dataProvider);

            using (DbConnection connection = dataProviderFactory.CreateConnection())
            {
                connection.ConnectionString = connectionString;

                connection.Open();

                // The connection is opened even when action is null, so connectivity is still
                // tested; it is disposed on return.
                return action == null ? default(T) : action(connection);
            }
        }

        /// <summary>
        /// Execute SQL Query and call given action for results.
        /// </summary>
        /// <typeparam name="T">Return type of action.</typeparam>
        /// <typeparam name="TParameter">Parameter type of action.</typeparam>
        /// <param name="dataProvider">Data provider string type. Must be something like System.Data.SqlClient</param>
        /// <param name="connectionString">Database connect string.</param>
        /// <param name="query">Query string.</param>
        /// <param name="parameterValues">Dictionary of parameters and values.</param>
        /// <param name="parameter">Action parameter. <see cref="DbDataReader"/> is first.</param>
        /// <param name="action">Action delegate.</param>
        /// <param name="customConnection"></param>
        /// <returns>Action response.</returns>
        public static T RunQuery<T, TParameter>(string dataProvider, string connectionString, Query query, IDictionary<string, object> parameterValues, TParameter parameter, Func<DbDataReader, TParameter, T> action, DbConnection customConnection)
        {
            // Binds the extra parameter into a closure so the single-argument overload can do the
            // execution.
            Func<DbDataReader, T> internalAction = (reader) =>
                                                   {
                                                       return action == null
                                                                  ? default(T)
                                                                  : action(reader, parameter);
                                                   };
            return RunQuery<T>(dataProvider, connectionString, query, parameterValues, internalAction, customConnection);
        }

        /// <summary>
        /// Execute SQL Query and call given action for results.
        /// </summary>
        /// <typeparam name="T">Return type of action.</typeparam>
        /// <param name="dataProvider">Data provider string type. Must be something like System.Data.SqlClient</param>
        /// <param name="connectionString">Database connect string.</param>
        /// <param name="query">Query string.</param>
        /// <param name="parameterValues">Dictionary of parameters and values.</param>
        /// <param name="action">Action delegate.</param>
        /// <param name="customDbConnection"></param>
        /// <returns>Action response.</returns>
        public static T RunQuery<T>(string dataProvider, string connectionString, Query query, IDictionary<string, object> parameterValues, Func<DbDataReader, T> action, DbConnection customDbConnection)
        {
            // CloseConnection ties the connection's lifetime to the reader as well as to the using
            // block.
            return RunQuery(dataProvider, connectionString, query, parameterValues, action, CommandBehavior.CloseConnection, customDbConnection);
        }

        /// <summary>
        /// Execute SQL Query and call given action for results.
        /// </summary>
        /// <typeparam name="T">Return type of action.</typeparam>
        /// <param name="dataProvider">Data provider string type. Must be something like System.Data.SqlClient</param>
        /// <param name="connectionString">Database connect string.</param>
        /// <param name="query">Query string.</param>
        /// <param name="action">Action delegate.</param>
        /// <returns>Action response.</returns>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Query is entered by user")]
        public static T RunQuerySchemaOnly<T>(string dataProvider, string connectionString, string query, Func<DbDataReader, T> action)
        {
            Query q = new Query
            {
                CommandText = query
            };

            // With no value map, every parameter found in the text is bound to DBNull instead of
            // raising a missing-parameter error.
            Dictionary<string, object> parameterValues = null;

            // SchemaOnly returns column metadata without rows, so this can describe a query's
            // fields cheaply.
            return QueryHelper.RunQuery(dataProvider, connectionString, q, parameterValues, action, CommandBehavior.SchemaOnly | CommandBehavior.CloseConnection, null);
        }

        /// <summary>
        /// Internal method for executing queries.
        /// </summary>
        /// <typeparam name="T">Return type of action.</typeparam>
        /// <param name="dataProvider">Data provider string type. Must be something like System.Data.SqlClient</param>
        /// <param name="connectionString">Database connect string.</param>
        /// <param name="query">Query string.</param>
        /// <param name="parameterValues">Dictionary of parameters and values.</param>
        /// <param name="action">Action delegate.</param>
        /// <param name="behavior">Command behavior.</param>
        /// <param name="customDbConnection">DbCOnnection.</param>
        /// <returns>Action response.</returns>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Query is entered by user")]
        private static T RunQuery<T>(string dataProvider, string connectionString, Query query, IDictionary<string, object> parameterValues, Func<DbDataReader, T> action, CommandBehavior behavior, DbConnection customDbConnection)
        {
            string dataProviderDiscovered;
            DbConnection connection;

            // A caller-supplied connection wins over the provider name and connection string, and
            // is disposed here like an owned one.
            if (customDbConnection != null)
            {
                // The provider is inferred from the connection's type namespace, since no provider
                // name comes with it.
                dataProviderDiscovered = DiscoverProvider(customDbConnection);
                connection = customDbConnection;
            }
            else
            {
                // Both values are needed to build an owned connection; either missing is reported
                // as a missing connection string.
                if (string.IsNullOrEmpty(dataProvider) || string.IsNullOrEmpty(connectionString))
                {
                    throw new ConnectionStringNotFoundException();
                }

                DbProviderFactory dataProviderFactory = DbProviderFactories.GetFactory(dataProvider);

                dataProviderDiscovered = dataProvider;
                connection = dataProviderFactory.CreateConnection();
                connection.ConnectionString = connectionString;
            }

            using (connection)
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    // Parameters are extracted from the query text per provider syntax before the
                    // command text is set.
                    PrepareParameters(dataProviderDiscovered, query.CommandText, parameterValues, command);
                    command.CommandText = query.CommandText;
                    command.Connection = connection;
                    command.CommandType = CommandType.Text;

                    // A negative timeout keeps the provider's default command timeout; zero is
                    // passed through.
                    if (query.Timeout >= 0)
                    {
                        command.CommandTimeout = query.Timeout;
                    }

                    // A custom connection may arrive already open; opening it twice would throw.
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }

                    using (DbDataReader reader = command.ExecuteReader(behavior))
                    {
                        return action == null ? default(T) : action(reader);
                    }
                }
            }


        }

        /// <summary>
        /// This is quick and dirty way to find out provider from connection, but it works.
        /// </summary>
        /// <param name="connection">Given DbConnection.</param>
        /// <returns>Provider string.</returns>
        private static string DiscoverProvider(DbConnection connection)
        {
            // Yields values such as "System.Data.SqlClient", which match the provider constants
            // used for parameter syntax.
            return connection.GetType().Namespace;
        }

        /// <summary>
        /// Preparing parameters by given data provide,
        /// </summary>
        /// <param name="dataProvider">Data provide string.</param>
        /// <param name="query">Query string.</param>
        /// <param name="parameterValues">Dictionary of parameter/value.</param>
        /// <param name="command">The command to set.</param>
        private static void PrepareParameters(string dataProvider, string query, IDictionary<string, object> parameterValues, DbCommand command)
        {
            IEnumerable<string> parameterNames = GetParameterNamesInQuery(dataProvider, query);
            foreach (string parameterName in parameterNames)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = parameterName;
                // Throws MissingSqlParameterException when a map is given but lacks this name.
                parameter.Value = GetParameterValue(parameterName, parameterValues);

                command.Parameters.Add(parameter);
            }

        }

        /// <summary>
        /// Returns set of parameter names int the query.
        /// </summary>
        /// <param name="dataProvider">Provider string.</param>
        /// <param name="query">SQL Query clause.</param>
        /// <returns>IEnumerable with paramater names</returns>
        public static IEnumerable<string> GetParameterNamesInQuery(string dataProvider, string query)
        {
            // String literals are collapsed to '' first, so text like '@x' or ':x' inside quotes
            // is not mistaken for a parameter.
            var regEx1 = new Regex(StringRegExPattern);
            var query2 = regEx1.Replace(query, "''");

            string pattern;
            // Unlisted providers, DB2 included, fall back to the @name syntax.
            switch (dataProvider)
            {
                case SqlServerDataProvider:
                    pattern = SqlServerParameterRegExPattern;
                    break;
                case OracleDataProvider:
                case NetOracleDataProvider:
                    pattern = OracleServerParameterRegExPattern;
                    break;
                case MySqlDataProvider:
                    pattern = MySqlParameterRegExPattern;
                    break;
                default:
                    pattern = MySqlParameterRegExPattern;
                    break;
            }

            var regEx2 = new Regex(pattern);
            var parameters = regEx2.Matches(query2);

            // The prefix character is dropped, and names differing only in case yield one
            // parameter, e.g. "@Id ... @id" gives "Id" once.
            return parameters.Cast<Match>().Select(x => x.Value.Substring(1)).Distinct(StringComparer.OrdinalIgnoreCase);
        }

        private static object GetParameterValue(string parameterName, IDictionary<string, object> parameterValues)
        {
            // A null map means no values at all, so every parameter is bound to DBNull.
            if (parameterValues == null)
            {
                return DBNull.Value;
            }

            object value;
            if (parameterValues.TryGetValue(parameterName, out value))
            {
                // A present key with a null value is sent as DBNull, since ADO.NET does not accept
                // null as a parameter value.
                return value ?? DBNull.Value;
            }

            throw new MissingSqlParameterException
            {
                ParameterName = parameterName
            };
        }
    }
}
