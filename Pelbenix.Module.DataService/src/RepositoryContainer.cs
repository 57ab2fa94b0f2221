using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using NLog;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Module.DataService.MariadbMybatis.Properties;
using Pelbenix.Module.DataService.MariadbMybatis.Repository.Discharge;
using Pelbenix.Module.DataService.MariadbMybatis.Repository.History;
using Pelbenix.Module.DataService.MariadbMybatis.Repository.Info;
using Pelbenix.Module.DataService.MariadbMybatis.Repository.Mem;

namespace Pelbenix.Module.DataService.MariadbMybatis
{
    /// <summary>
    /// Holds one session factory and one lazily built repository per database: info, mem, history
    /// and discharge log.
    /// </summary>
    public class RepositoryContainer : IRepositoryContainer
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly InfoSessionFactory _infoSessionFactory;
        private readonly HistorySessionFactory _historySessionFactory;
        private readonly MemSessionFactory _memSessionFactory;
        private readonly DisLogSessionFactory _disLogSessionFactory;

        private IInfoRepository _infoRepository;
        private IHistoryRepository _historyRepository;
        private IMemRepotitory _memRepository;
        private IDischargeLogRepository _dischargeLogRepository;

        /// <summary>
        /// Keyed by byte[], which compares by reference, so two arrays with equal contents are two
        /// different keys.
        /// </summary>
        private readonly ConcurrentDictionary<byte[], DisLogRepositoryContainer> _disLogRepositoryDic =
            new ConcurrentDictionary<byte[], DisLogRepositoryContainer>();

        public RepositoryContainer()
        {
            _infoSessionFactory = new InfoSessionFactory();
            _memSessionFactory = new MemSessionFactory();
            _historySessionFactory = new HistorySessionFactory();
            _disLogSessionFactory = new DisLogSessionFactory();
        }

        /// <summary>
        /// Every key is optional; a missing key leaves its setting null, and that null is still
        /// saved over any earlier value.
        /// </summary>
        public RepositoryContainer(Dictionary<string, string> DataConnectionInfo)
        {
            string constr;
            DataConnectionInfo.TryGetValue("constr", out constr);
            Settings.Default.constr = constr;
            string InfoConnectionString;
            DataConnectionInfo.TryGetValue("InfoConnectionString", out InfoConnectionString);
            Settings.Default.InfoConnectionString = InfoConnectionString;
            string HistoryConnectionString;
            DataConnectionInfo.TryGetValue("HistoryConnectionString", out HistoryConnectionString);
            Settings.Default.HistoryConnectionString = HistoryConnectionString;
            string memConnectionString;
            DataConnectionInfo.TryGetValue("memConnectionString", out memConnectionString);
            Settings.Default.memConnectionString = memConnectionString;
            string DischargeConnectionString;
            DataConnectionInfo.TryGetValue("DischargeConnectionString", out DischargeConnectionString);
            Settings.Default.DischargeConnectionString = DischargeConnectionString;
            // Saving must happen before the factories below are built, because each factory reads
            // its connection string from Settings.Default when it is created.
            Settings.Default.Save(); // Don't forget to save your settings afterwards!

            _infoSessionFactory = new InfoSessionFactory();
            _memSessionFactory = new MemSessionFactory();
            _historySessionFactory = new HistorySessionFactory();
            _disLogSessionFactory = new DisLogSessionFactory();
        }


        /// <summary>
        /// A failed delete is only logged; the caller gets no exception and no result telling it
        /// whether the bank was removed.
        /// </summary>
        public void DeleteBank(Guid bankId)
        {
            try
            {
                InfoRepository.Delete<Bank>(bankId);
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        #region property
        public IInfoRepository InfoRepository
        {
            // The lazy creation has no lock, so two threads reading this at the same time can each
            // build a repository, and the later one is kept.
            get {return _infoRepository ?? (_infoRepository = new InfoRepository(_infoSessionFactory.UnitOfWork)); }
        }

        public IMemRepotitory MemRepository
        {
            get { return _memRepository ?? (_memRepository = new MemRepository(_memSessionFactory.UnitOfWork));}
        }

        public IHistoryRepository HistoryRepository
        {
            get {return _historyRepository ?? (_historyRepository = new HIstoryRepository(_historySessionFactory.UnitOfWork));}
           
        }

        public IDischargeLogRepository DisLogRepository
        {
            get {return _dischargeLogRepository ?? (_dischargeLogRepository = new DisLogRepository(_disLogSessionFactory.UnitOfWork)); }
        }


        #endregion

    }

    /// <summary>
    /// Builds its own mem and history factories, so every instance runs the database and table
    /// creation steps again.
    /// </summary>
    internal class BankRepositoryContainer
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly byte[] _bankId;

        private readonly MemSessionFactory _memSessionFactory;
        private IMemRepotitory _memRepository;

        private readonly HistorySessionFactory _historySessionFactory;
        private IHistoryRepository _historyRepository;


        public BankRepositoryContainer(byte[] bankId)
        {
            _bankId = bankId;

            _memSessionFactory = new MemSessionFactory();
            _historySessionFactory = new HistorySessionFactory();
        }

        #region property

        public IMemRepotitory MemRepository
        {
            get {return _memRepository ?? (_memRepository = new MemRepository(_memSessionFactory.UnitOfWork));}
     
        }

        public IHistoryRepository HistoryRepository
        {
            get {return _historyRepository ?? (_historyRepository = new HIstoryRepository(_historySessionFactory.UnitOfWork));}
         
        }
        #endregion
    }

    /// <summary>
    /// Each instance makes a new DisLogSessionFactory, so the discharge-log connection and tables
    /// are set up once per container.
    /// </summary>
    internal class DisLogRepositoryContainer
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly DisLogSessionFactory _disLogSessionFactory;
        private IDischargeLogRepository _dischargeLogRepository;

        public DisLogRepositoryContainer()
        {
            _disLogSessionFactory = new DisLogSessionFactory();
        }

        #region property

        public IDischargeLogRepository DisLogRepository
        {
            get {
                return _dischargeLogRepository ??
                       (_dischargeLogRepository = new DisLogRepository(_disLogSessionFactory.UnitOfWork));
            }
        }

        #endregion
    }
}
