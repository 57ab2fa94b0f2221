// Stand-in for the IBatisNet library (IBatisNet.DataMapper), written from this project's calls.
using System.Collections.Generic;
using IBatisNet.Common;

namespace IBatisNet.DataMapper
{
    /// <summary>
    /// Runs the statements of a SQL map by id ("Namespace.id"). Statements called on the same
    /// thread while a BeginTransaction session is open run inside that transaction.
    /// </summary>
    public interface ISqlMapper
    {
        /// <summary>Returns the generated key of an auto-increment insert, else null.</summary>
        object Insert(string statementName, object parameterObject);
        int Update(string statementName, object parameterObject);
        int Delete(string statementName, object parameterObject);
        IList<T> QueryForList<T>(string statementName, object parameterObject);
        /// <summary>The first row, or default(T) when there is none.</summary>
        T QueryForObject<T>(string statementName, object parameterObject);
        IDalSession BeginTransaction();
    }
}
