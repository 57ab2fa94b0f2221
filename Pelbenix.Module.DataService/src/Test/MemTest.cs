/*
 * NUnit fixture for the in-memory store. One test drops its tables through MemSessionFactory, and
 * the other writes one cell with random readings for a fixed bank id through MemRepository.
 */
using NUnit.Framework;
using System;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Module.DataService.MariadbMybatis;
using Pelbenix.Module.DataService.MariadbMybatis.Repository.Mem;

namespace Pelbenix.Module.DataService.MariadbMybatis.Test
{
    [TestFixture]
    class MemTest
    {
        private IRepositoryContainer _repositoryContainer = null;
        private MemSessionFactory _memSessionFactory = null;

        public MemTest()
        {
            _repositoryContainer = new RepositoryContainer();
            _memSessionFactory = new MemSessionFactory();
        }

        [Test]
        public void Tables_DropTest()
        {
            _memSessionFactory.DropTables();
        }

        [Test]
        public void Etc_MpTest()
        {
            Guid BankId = Guid.Parse("00000002-0127-0000-0001-000000000000");

            var MemRepository = _repositoryContainer.MemRepository;

            // Next(11, 55) gives 11 to 54, so voltage falls between 1.1 and 5.4. Resistance falls
            // between 0.001 and 0.009, and temperature between 10.0 and 99.9. Each division is
            // done in float and then widened, so 1.1 becomes about 1.10000002 as a double.
            var random = new Random();
            // Both the key time and the update time sit one hour before the run.
            var time = DateTime.Now.AddHours(-1);
            var cell = new Cell
            {
                BankId = BankId,
                CellNo = 1,
                KeyTime = time,
                UpdateTime = time,
                Voltage = new Voltage { Value = (double)(random.Next(11, 55) / 10f), State = HighLowState.NORMAL, Time = time },
                Resistance = new Resistance { Value = (double)(random.Next(1, 10) / 1000f), State = State.NORMAL, Time = time },
                Temperature = new Temperature { Value = (double)(random.Next(100, 1000) / 10f), State = HighLowState.NORMAL, Time = time }
            };

            MemRepository.AddOrUpdate<Cell>(cell);
        }
    }
}
