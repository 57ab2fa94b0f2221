using System;
using System.Diagnostics;
using IBatisNet.Common.Utilities;
using IBatisNet.DataMapper.Configuration;
using MySql.Data.MySqlClient;
using NLog;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Module.DataService.MariadbMybatis.MySqlCommon;
using Pelbenix.Module.DataService.MariadbMybatis.Properties;

namespace Pelbenix.Module.DataService.MariadbMybatis.Repository.History
{
    /// <summary>
    /// Like the mem factory: the constructor makes sure the history database and its tables
    /// exist, and throws if the server cannot be reached.
    /// </summary>
    internal class HistorySessionFactory : ISessionFactory
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly string ConnStr = Settings.Default.HistoryConnectionString;
        private IUnitOfWork _uow;

        public HistorySessionFactory()
        {
            CheckHistoryDatabase();
            CreateHistoryTalbe();
        }

        public void CreateHistoryTalbe()
        {
            using (ITransaction trx = UnitOfWork.BeginTransaction())
            {
                UnitOfWork.CreateTable();
                trx.Complete();
            }
        }

        public void DropTables()
        {
            UnitOfWork.DropTable();
        }

        public IUnitOfWork UnitOfWork
        {
            get { return _uow ?? (_uow = GetUnitOfWork()); }
        }

        private IUnitOfWork GetUnitOfWork()
        {
            log.Trace("Get IUnitOfWork of ibatis session");
            var xmlDocument = Resources.GetConfigAsXmlDocument("conf\\SqlMapForHistory.config");
            var dataSource = xmlDocument.GetElementsByTagName("dataSource")[0];
            dataSource.Attributes["connectionString"].Value =
                string.Format(dataSource.Attributes["connectionString"].Value, ConnStr);
            return new HistoryUnitOfWork(new DomSqlMapBuilder().Configure(xmlDocument));
        }

        public void CheckHistoryDatabase()
        {
            var sw = Stopwatch.StartNew();
            try
            {
                using (MySqlConnection conn = new MySqlConnection(string.Format("data source={0}", Settings.Default.constr)))
                {
                    conn.Open();
                    CreateDataBase(new MysqlCommon(conn));
                }
            }
            catch (Exception ex)
            {
                log.Fatal(new LogMessageGenerator(ex.ToString));
                throw;
            }
            sw.Stop();
            log.Info("Done.\nElapsed : {0}", sw.Elapsed.ToString());
        }

        public void CreateDataBase(MysqlCommon sh)
        {
            if (sh.GetDatabaseList().Select("Databases = 'history'").Length == 0)
            {
                log.Info("{0} No.\n\t- Create new history Database.", "Check Database history: ");
                sh.Non_Select_Execution("Create Database history", "");
            }
            else
            {
                log.Info("{0} OK.", "Check Database history: ");
            }
        }
    }
}
