using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using IBatisNet.DataMapper.Configuration;
using IBatisNet.Common.Utilities;
using MySql.Data.MySqlClient;
using NLog;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Module.DataService.MariadbMybatis.MySqlCommon;
using Pelbenix.Module.DataService.MariadbMybatis.Properties;

namespace Pelbenix.Module.DataService.MariadbMybatis.Repository.Mem
{
    /// <summary>
    /// The constructor makes sure the mem database and its tables exist, so it opens database
    /// connections and throws if the server cannot be reached.
    /// </summary>
    internal class MemSessionFactory : ISessionFactory
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read once when the instance is built, so later changes to the setting do not reach an
        /// existing factory.
        /// </summary>
        private readonly string ConnStr = Settings.Default.memConnectionString;
        private IUnitOfWork _uow;

        public MemSessionFactory()
        {
            CheckMemDatabase();
            CreateMemTables();
        }

        public void CreateMemTables()
        {
            // Table creation runs inside one transaction, but MySQL commits DDL implicitly, so
            // tables already created stay if a later one fails.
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


        #region property

        public IUnitOfWork UnitOfWork
        {
            get { return _uow ?? (_uow = GetUnitOfWork()); }
        }

        private IUnitOfWork GetUnitOfWork()
        {
            log.Trace("Get IUnitOfWork of ibatis session");
            var domSqlMapBuilder = new DomSqlMapBuilder();
            var xmlDocument = Resources.GetConfigAsXmlDocument("conf\\SqlMapForMem.config");

            // Assumes the config has a dataSource element; if it is missing, indexing returns null
            // and the next line throws a NullReferenceException.
            var dataSource = xmlDocument.GetElementsByTagName("dataSource")[0];
            if (dataSource.Attributes != null)
            {
                // The config's connectionString acts as a format template, and {0} is replaced by
                // the mem connection string. A literal brace in the template makes string.Format
                // throw.
                dataSource.Attributes["connectionString"].Value =
                    string.Format(dataSource.Attributes["connectionString"].Value, ConnStr);
            }
            else
            {
                log.Error("datasource is null");
                DalExeption.HandleExcpetion("connectionString is null", null);
            }

            return new MemUnitOfWork(domSqlMapBuilder.Configure(xmlDocument));
        }

        #endregion

        #region sub methods

        /// <summary>
        /// Mem 데이터베이스 생성
        /// </summary>
        public void CheckMemDatabase()
        {
            var sw = Stopwatch.StartNew();
            
            try
            {
                // 연결합니다.
                using (MySqlConnection conn = new MySqlConnection(string.Format("data source={0}", Settings.Default.constr)))
                {
                    // 사용할 명령어 개체를 만듭니다.
                    using (MySqlCommand cmd = new MySqlCommand())
                    {
                        // 데이타베이스 서버에 연결
                        conn.Open();
                        cmd.Connection = conn;
                        MysqlCommon sh = new MysqlCommon(conn);

                        CreateDataBase(sh);

                        conn.Close(); // Mem 데이터베이스 생성이 완료되었습니다.
                    } // end of using
                } // end of using
            }
            catch (Exception ex)
            {
                // The failure is logged as fatal and rethrown, so a constructor that cannot create
                // the database fails.
                log.Fatal(new LogMessageGenerator(ex.ToString));
                throw;
            }

            sw.Stop();
            log.Info("Done.\nElapsed : {0}", sw.Elapsed.ToString());
        }

        public void CreateDataBase(MysqlCommon sh)
        {
            // DataTable.Select filter on the "Databases" column; it matches only the lowercase
            // name mem.
            var search = sh.GetDatabaseList().Select("Databases = 'mem'");
            if (search.Length == 0)
            {
                log.Info("{0} No.\n\t- Create new mem Database.", "Check Database mem: ");
                sh.Non_Select_Execution("Create Database mem", "");
            }
            else
            {
                log.Info("{0} OK.", "Check Database mem: ");
            }
        }
        #endregion
    }
}
