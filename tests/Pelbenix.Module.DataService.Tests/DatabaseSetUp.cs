using System;
using MySql.Data.MySqlClient;
using NUnit.Framework;
using Pelbenix.Bms.Domain;
using Pelbenix.Module.DataService.MariadbMybatis.Properties;

namespace Pelbenix.Module.DataService.MariadbMybatis
{
    /// <summary>
    /// Runs once before the data service's own tests and these: starts them on emptied databases, as the own
    /// tests count rows (InfodbTest expects exactly one bank after its insert) and
    /// HistoryTest.InsertCellTest reads today's records of a fixed bank.
    /// </summary>
    [SetUpFixture]
    public class DatabaseSetUp
    {
        private static readonly Guid OwnTestHistoryBank = Guid.Parse("441792b0-46a0-40d6-ad8a-274255d50159");

        [OneTimeSetUp]
        public void FreshDatabases()
        {
            Reset();
        }

        /// <summary>
        /// Drops the four databases, builds a container on the emptied server, and stores a bank
        /// record with cell 1 for the own history test.
        /// </summary>
        public static RepositoryContainer Reset()
        {
            using (var connection = new MySqlConnection("data source=" + Settings.Default.constr))
            {
                connection.Open();
                foreach (string db in new[] {"info", "mem", "history", "discharge"})
                {
                    new MySqlCommand("DROP DATABASE IF EXISTS " + db, connection).ExecuteNonQuery();
                }
            }

            var container = new RepositoryContainer();
            var cell = new Cell {BankId = OwnTestHistoryBank, CellNo = 1, KeyTime = DateTime.Now, UpdateTime = DateTime.Now};
            cell.Voltage.Value = 2.1;
            container.HistoryRepository.AddOrUpdate(new BankData {BankId = OwnTestHistoryBank, KeyTime = cell.KeyTime, TotalVolt = 50.4});
            container.HistoryRepository.InsertUpdateRecord(cell);
            return container;
        }
    }
}
