using System;
using System.Diagnostics;
using IBatisNet.Common.Utilities;
using IBatisNet.DataMapper.Configuration;
using MySql.Data.MySqlClient;
using NLog;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Module.DataService.MariadbMybatis.MySqlCommon;
using Pelbenix.Module.DataService.MariadbMybatis.Properties;

namespace Pelbenix.Module.DataService.MariadbMybatis.Repository.Discharge
{
    /// <summary>
    /// Like the mem and history factories: the constructor makes sure the discharge database and
    /// its tables exist, and throws if the server cannot be reached.
    /// </summary>
    internal class DisLogSessionFactory : ISessionFactory
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly string ConnStr = Settings.Default.DischargeConnectionString;
        private IUnitOfWork _uow;

        public DisLogSessionFactory()
        {
            CheckDisLogDatabase();
            CreateDisLogTables();
        }

        public void CreateDisLogTables()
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
            var xmlDocument = Resources.GetConfigAsXmlDocument("conf\\SqlMapForDischarge.config");
            var dataSource = xmlDocument.GetElementsByTagName("dataSource")[0];
            dataSource.Attributes["connectionString"].Value =
                string.Format(dataSource.Attributes["connectionString"].Value, ConnStr);
            return new DisLogUnitOfWork(new DomSqlMapBuilder().Configure(xmlDocument));
        }

        public void CheckDisLogDatabase()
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
            if (sh.GetDatabaseList().Select("Databases = 'discharge'").Length == 0)
            {
                log.Info("{0} No.\n\t- Create new discharge Database.", "Check Database discharge: ");
                sh.Non_Select_Execution("Create Database discharge", "");
            }
            else
            {
                log.Info("{0} OK.", "Check Database discharge: ");
            }
        }
    }
}
