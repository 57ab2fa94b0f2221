using System.Data;
using MySql.Data.MySqlClient;

namespace Pelbenix.Module.DataService.MariadbMybatis.MySqlCommon
{
    /// <summary>
    /// Schema helpers over an open connection. The lists come back as DataTables with one column
    /// named Databases, Tables or Field, so callers can filter them with DataTable.Select.
    /// </summary>
    public class MysqlCommon
    {
        private readonly MySqlConnection _connection;

        public MysqlCommon(MySqlConnection openConnection)
        {
            _connection = openConnection;
        }

        public DataTable GetDatabaseList()
        {
            return Query("SELECT SCHEMA_NAME AS `Databases` FROM information_schema.SCHEMATA", null, null);
        }

        public DataTable GetTableList()
        {
            return Query("SELECT TABLE_NAME AS `Tables` FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE()", null, null);
        }

        public DataTable GetColumnStatus(string table)
        {
            return Query("SELECT COLUMN_NAME AS `Field`, COLUMN_TYPE AS `Type` FROM information_schema.COLUMNS " +
                         "WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @table ORDER BY ORDINAL_POSITION", "@table", table);
        }

        /// <summary>
        /// Runs a statement that returns no rows; a non-empty database name switches to that
        /// database first.
        /// </summary>
        public int Non_Select_Execution(string sql, string database)
        {
            if (!string.IsNullOrEmpty(database))
            {
                _connection.ChangeDatabase(database);
            }
            using (var cmd = new MySqlCommand(sql, _connection))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public void RenameTable(string from, string to)
        {
            Non_Select_Execution("RENAME TABLE " + Quote(from) + " TO " + Quote(to), "");
        }

        /// <summary>
        /// Copies the columns both tables have.
        /// </summary>
        public void CopyAllData(string from, string to)
        {
            var columns = new System.Collections.Generic.List<string>();
            DataTable target = GetColumnStatus(to);
            foreach (DataRow row in GetColumnStatus(from).Rows)
            {
                string name = (string)row["Field"];
                if (target.Select("Field = '" + name.Replace("'", "''") + "'").Length > 0)
                {
                    columns.Add(Quote(name));
                }
            }
            string list = string.Join(", ", columns);
            Non_Select_Execution("INSERT INTO " + Quote(to) + " (" + list + ") SELECT " + list + " FROM " + Quote(from), "");
        }

        public void DropTable(string table)
        {
            Non_Select_Execution("DROP TABLE IF EXISTS " + Quote(table), "");
        }

        private DataTable Query(string sql, string parameter, object value)
        {
            using (var cmd = new MySqlCommand(sql, _connection))
            {
                if (parameter != null)
                {
                    cmd.Parameters.AddWithValue(parameter, value);
                }
                var table = new DataTable();
                using (var adapter = new MySqlDataAdapter(cmd))
                {
                    adapter.Fill(table);
                }
                return table;
            }
        }

        private static string Quote(string identifier)
        {
            return "`" + identifier.Replace("`", "``") + "`";
        }
    }
}
