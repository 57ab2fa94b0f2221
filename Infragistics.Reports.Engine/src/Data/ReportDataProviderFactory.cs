/*
 * Builds the data provider for a report data source. Each data source parameter whose value has
 * the form "=Parameters.Name" is resolved against the supplied report parameters. A SQL or object
 * provider is then picked by the source's runtime type. The resolved map is keyed
 * case-insensitively by data source parameter name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Infragistics.Reports.Engine.Data;

namespace Infragistics.Reports.Engine.Data
{
    internal static class ReportDataProviderFactory
    {
        /// <summary>
        /// Creates the data provider for the provided <paramref name="dataSource"/>.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="dbConnectionProvider">An instance of the <see cref="IReportDbConnectionProvider"/> interface.</param>
        /// <returns>Instance of the <see cref="IReportDataProvider"/> created for the specified <paramref name="dataSource"/></returns>
        internal static IReportDataProvider CreateReportDataProvider(DataSource dataSource, IDictionary<string, object> parameters, IReportDbConnectionProvider dbConnectionProvider)
        {
            // Captures the report parameter name from values like " = Parameters.Region " with any
            // spacing and case; IsMatch finds the pattern anywhere in the value, not only at its
            // start.
            var expressionPattern = new Regex(@"\s*=\s*Parameters\.(?<parameterName>\w+)\s*", RegexOptions.IgnoreCase);
            var comparer = StringComparer.OrdinalIgnoreCase;

            // Only entries whose referenced report parameter exists are kept; e.g.
            // "=Parameters.Year" with parameters holding Year = 5 maps to 5, while an unknown name
            // drops the entry, and two data source parameters differing only in case make
            // ToDictionary throw.
            var sqlDataParameters = dataSource.Parameters
                .Where(p => expressionPattern.IsMatch(p.Value) && parameters.ContainsKey(expressionPattern.Match(p.Value).Groups["parameterName"].Captures[0].Value))
                .ToDictionary(p => p.Name, p =>
                                                {
                                                    if (!expressionPattern.IsMatch(p.Value))
                                                    {
                                                        return null;
                                                    }
                                                    return parameters[expressionPattern.Match(p.Value).Groups["parameterName"].Captures[0].Value];
                                                }, comparer);

            var sqlDataSource = dataSource as SqlDataSource;

            if (sqlDataSource != null)
            {
                // SQL sources also get the full report parameter map and the connection provider,
                // which can supply a connection in place of the source's connection string.
                return new SqlReportDataProvider(sqlDataSource, sqlDataParameters, parameters, dbConnectionProvider);
            }

            var objectDataSource = dataSource as ObjectDataSource;

            if (objectDataSource != null)
            {
                return new ObjectDataProvider(objectDataSource, sqlDataParameters);
            }

            // Any data source that is neither SQL nor object based is rejected here.
            throw new NotImplementedException(SR.UnknownDataProviderErrorMsg);
        }

    }


}
