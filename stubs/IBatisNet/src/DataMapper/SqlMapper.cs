// Stand-in for the IBatisNet library (IBatisNet.DataMapper), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using IBatisNet.Common;
using MySql.Data.MySqlClient;

namespace IBatisNet.DataMapper
{
    /// <summary>
    /// Runs mapped statements through MySql.Data. "#Name#" in a statement becomes a command
    /// parameter whose value is read from the parameter object: a dictionary key, a property or
    /// field path such as "Voltage.Value", or the object itself when it is a plain value.
    /// Result columns fill the result class by name ("LastestTag.Id" fills a nested object).
    /// </summary>
    public class SqlMapper : ISqlMapper
    {
        private static readonly Regex Placeholder = new Regex(@"#([A-Za-z_][\w.]*)#", RegexOptions.Compiled);

        private readonly string _connectionString;
        private readonly Dictionary<string, string> _statements;
        private readonly ThreadLocal<SqlMapSession> _session = new ThreadLocal<SqlMapSession>();

        public SqlMapper(string connectionString, Dictionary<string, string> statements)
        {
            _connectionString = connectionString;
            _statements = statements;
        }

        public object Insert(string statementName, object parameterObject)
        {
            return Run(statementName, parameterObject, cmd =>
            {
                cmd.ExecuteNonQuery();
                return cmd.LastInsertedId > 0 ? (object)cmd.LastInsertedId : null;
            });
        }

        public int Update(string statementName, object parameterObject)
        {
            return Run(statementName, parameterObject, cmd => cmd.ExecuteNonQuery());
        }

        public int Delete(string statementName, object parameterObject)
        {
            return Run(statementName, parameterObject, cmd => cmd.ExecuteNonQuery());
        }

        public IList<T> QueryForList<T>(string statementName, object parameterObject)
        {
            return Run(statementName, parameterObject, cmd =>
            {
                var list = new List<T>();
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(ObjectAccess.ReadRow<T>(reader));
                    }
                }
                return (IList<T>)list;
            });
        }

        public T QueryForObject<T>(string statementName, object parameterObject)
        {
            return Run(statementName, parameterObject, cmd =>
            {
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    return reader.Read() ? ObjectAccess.ReadRow<T>(reader) : default(T);
                }
            });
        }

        public IDalSession BeginTransaction()
        {
            if (_session.Value != null)
            {
                throw new DataMapperException("A transaction is already open on this thread.");
            }
            MySqlConnection connection = Open();
            try
            {
                var session = new SqlMapSession(this, connection, connection.BeginTransaction());
                _session.Value = session;
                return session;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        internal void EndSession(SqlMapSession session)
        {
            if (_session.Value == session)
            {
                _session.Value = null;
            }
        }

        private MySqlConnection Open()
        {
            var connection = new MySqlConnection(_connectionString);
            connection.Open();
            return connection;
        }

        private TResult Run<TResult>(string statementName, object parameterObject, Func<MySqlCommand, TResult> work)
        {
            string sql;
            if (!_statements.TryGetValue(statementName, out sql))
            {
                throw new DataMapperException("There is no statement named " + statementName + " in this SqlMap.");
            }

            SqlMapSession session = _session.Value;
            MySqlConnection connection = session != null ? session.Connection : Open();
            try
            {
                using (MySqlCommand cmd = connection.CreateCommand())
                {
                    if (session != null)
                    {
                        cmd.Transaction = session.Transaction;
                    }
                    cmd.CommandText = Placeholder.Replace(sql, m =>
                    {
                        string name = "@" + m.Groups[1].Value.Replace('.', '_');
                        if (!cmd.Parameters.Contains(name))
                        {
                            cmd.Parameters.AddWithValue(name, ObjectAccess.ToDbValue(ObjectAccess.GetValue(parameterObject, m.Groups[1].Value)));
                        }
                        return name;
                    });
                    return work(cmd);
                }
            }
            catch (Exception ex) when (!(ex is DataMapperException))
            {
                throw new DataMapperException("Error executing statement " + statementName + ": " + ex.Message, ex);
            }
            finally
            {
                if (session == null)
                {
                    connection.Dispose();
                }
            }
        }
    }

    internal sealed class SqlMapSession : IDalSession
    {
        private readonly SqlMapper _owner;
        private bool _completed;
        private bool _disposed;

        public SqlMapSession(SqlMapper owner, MySqlConnection connection, MySqlTransaction transaction)
        {
            _owner = owner;
            Connection = connection;
            Transaction = transaction;
        }

        public MySqlConnection Connection { get; private set; }
        public MySqlTransaction Transaction { get; private set; }

        public void Complete()
        {
            Transaction.Commit();
            _completed = true;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            try
            {
                if (!_completed)
                {
                    Transaction.Rollback();
                }
            }
            finally
            {
                _owner.EndSession(this);
                Connection.Dispose();
            }
        }
    }
}
