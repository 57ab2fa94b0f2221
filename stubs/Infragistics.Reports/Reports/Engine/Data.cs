// Stand-in for the Infragistics report core (engine data contracts and adapters), written from this
// project's calls. Not the vendor's code.
namespace Infragistics.Reports.Engine.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using Infragistics.Reports.Expressions.Evaluation;

    public interface IReportDataProvider
    {
        IEnumerable Execute();
        IEnumerable Execute(long recordsToFetch);
        IEnumerable<string> ParameterNamesInQuery { get; }
        DataItemTypeInfo ItemInfo { get; }
    }

    public interface IReportDbConnectionProvider
    {
        /// <summary>A connection for the named data source, or null to use the data source's own connection string.</summary>
        DbConnection GetConnection(string dataSourceName, IDictionary<string, ParameterValue> reportParameters);
    }

    public enum ConnectionLocation
    {
        Local,
        Server
    }

    public class ConnectionStringData
    {
        public string Name { get; set; }
        public string ConnectionString { get; set; }
        public string ProviderName { get; set; }
    }

    public interface IConnectionStringProvider : IEngineService
    {
        ConnectionStringData GetConnectionString(string name, ConnectionLocation location);
    }

    public interface IExternalDataSource : IDisposable
    {
        string DataSourceName { get; }
        IEnumerable Data { get; }
    }

    public interface ISortDataRequirement
    {
        Expressions.Expression Expression { get; set; }
        bool IsDesc { get; set; }
    }

    /// <summary>The field names and types of the rows a data provider returns.</summary>
    public class DataItemTypeInfo
    {
        public DataItemTypeInfo(IEnumerable<KeyValuePair<string, Type>> fields)
        {
            this.Fields = fields.ToList();
        }

        public IList<KeyValuePair<string, Type>> Fields { get; private set; }
    }

    public class Query
    {
        public Query()
        {
            this.Timeout = -1;
        }

        public string CommandText { get; set; }

        /// <summary>Command timeout in seconds; below zero the provider's default applies.</summary>
        public int Timeout { get; set; }
    }

    public class ParameterValue
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    [Serializable]
    public class ConnectionStringNotFoundException : Exception
    {
        public ConnectionStringNotFoundException() : base("No connection string was given.") { }
        protected ConnectionStringNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Reads every row of a data reader into memory (the reader's connection closes once the query
    /// returns): each row is a dictionary of column name to value, DBNull read as null.
    /// </summary>
    public class DbDataReaderToEnumerable
    {
        private readonly DbDataReader reader;

        public DbDataReaderToEnumerable(DbDataReader reader)
        {
            this.reader = reader;
            this.ItemInfo = new DataItemTypeInfo(Enumerable.Range(0, reader.FieldCount)
                .Select(i => new KeyValuePair<string, Type>(reader.GetName(i), reader.GetFieldType(i))));
        }

        public DataItemTypeInfo ItemInfo { get; private set; }

        public IEnumerable GetEnumerable()
        {
            return this.GetEnumerable(long.MaxValue);
        }

        public IEnumerable GetEnumerable(long recordsToFetch)
        {
            var rows = new List<IDictionary<string, object>>();
            while (rows.Count < recordsToFetch && this.reader.Read())
            {
                var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < this.reader.FieldCount; i++)
                    row[this.reader.GetName(i)] = this.reader.IsDBNull(i) ? null : this.reader.GetValue(i);
                rows.Add(row);
            }
            return rows;
        }
    }

    /// <summary>Hands out the objects of an object data source.</summary>
    public class ObjectDataProvider : IReportDataProvider
    {
        private readonly ObjectDataSource dataSource;

        public ObjectDataProvider(ObjectDataSource dataSource, IDictionary<string, object> parameterValues)
        {
            this.dataSource = dataSource;
        }

        public IEnumerable Execute()
        {
            return this.Execute(long.MaxValue);
        }

        public IEnumerable Execute(long recordsToFetch)
        {
            var items = (this.dataSource.Data ?? new object[0]).Cast<object>().TakeWhile((item, index) => index < recordsToFetch).ToList();
            var first = items.FirstOrDefault();
            this.ItemInfo = new DataItemTypeInfo(first == null ? Enumerable.Empty<KeyValuePair<string, Type>>()
                : first.GetType().GetProperties().Select(p => new KeyValuePair<string, Type>(p.Name, p.PropertyType)));
            return items;
        }

        public IEnumerable<string> ParameterNamesInQuery { get { return Enumerable.Empty<string>(); } }

        public DataItemTypeInfo ItemInfo { get; private set; }
    }

    public class EnumerableAdapter : IEnumerable
    {
        private readonly IEnumerable inner;

        public EnumerableAdapter(IEnumerable inner)
        {
            this.inner = inner ?? new object[0];
        }

        public IEnumerator GetEnumerator()
        {
            return this.inner.GetEnumerator();
        }
    }

    /// <summary>Stores the required fields of a data source's rows as a list of field dictionaries.</summary>
    public static class DataSourceSerializerHelper
    {
        public static void Serialize(Stream stream, IReportDataSource dataSource, IEnumerable<string> requiredFields)
        {
            var fields = requiredFields.ToList();
            var rows = new List<Dictionary<string, object>>();
            foreach (var item in dataSource)
            {
                var dictionary = item as IDictionary<string, object>;
                rows.Add(fields.ToDictionary(f => f, f => dictionary != null
                    ? (dictionary.ContainsKey(f) ? dictionary[f] : null)
                    : (item.GetType().GetProperty(f) == null ? null : item.GetType().GetProperty(f).GetValue(item, null))));
            }
            new BinaryFormatter().Serialize(stream, rows);
        }

        public static IEnumerable Deserialize(byte[] data)
        {
            using (var stream = new MemoryStream(data))
                return (IEnumerable)new BinaryFormatter().Deserialize(stream);
        }
    }
}

namespace Infragistics.Reports.Engine.Data.Sampling.DataStores
{
    using System;
    using System.Collections.Generic;

    public class DataStoreRequirement
    {
        public Guid ReportDataSourceId { get; set; }
        public IEnumerable<string> RequiredFields { get; set; }
        public string Expression { get; set; }
    }

    public interface IDataStoreRequirements
    {
        DataStoreRequirement[] GetDataRequirements();
    }
}
