using System;
using System.Collections.Generic;
using IBatisNet.DataMapper;
using Pelbenix.Bms.DataAccessLayer;

namespace Pelbenix.Module.DataService.MariadbMybatis.Repository
{
    /// <summary>
    /// Builds statement names as "&lt;type name&gt;.&lt;operation&gt;", so every mapped type needs
    /// a matching statement id in the SQL map files. Renaming a domain class breaks its lookup.
    /// </summary>
    internal abstract class UnitOfWork : IUnitOfWork
    {
        protected readonly ISqlMapper SqlMapper;
        public abstract void CreateTable();
        public abstract void DropTable();

        protected UnitOfWork(ISqlMapper sqlMapper)
        {
            SqlMapper = sqlMapper;
        }

        public void Add<T>(T entity)
        {
            try
            {
                string queryName = string.Format("{0}.Insert", typeof (T).Name);
                SqlMapper.Insert(queryName, entity);
            }
            catch (Exception e)
            {
                // What happens after the exception is handed to DalExeption decides whether
                // Repository's catch and rollback ever run.
                DalExeption.HandleExcpetion(e.Message, e);
            }
        }

        public void Update<T>(T entity)
        {
            try
            {
                string queryName = string.Format("{0}.Update", typeof (T).Name);
                SqlMapper.Update(queryName, entity);
            }
            catch (Exception e)
            {
                DalExeption.HandleExcpetion(e.Message, e);
            }
        }

        /// <summary>
        /// The "InsertUpdate" statement is run through Insert, so the upsert logic lives in the SQL
        /// map and not in code.
        /// </summary>
        public void AddOrUpdate<T>(T entity)
        {
            try
            {
                string queryName = string.Format("{0}.InsertUpdate", typeof (T).Name);
                SqlMapper.Insert(queryName, entity);
            }
            catch (Exception e)
            {
                DalExeption.HandleExcpetion(e.Message, e);
            }
        }


        public void Delete<T>(T entity)
        {
            try
            {
                string queryName = string.Format("{0}.Delete", typeof (T).Name);
                SqlMapper.Delete(queryName, entity);
            }
            catch (Exception e)
            {
                DalExeption.HandleExcpetion(e.Message, e);
            }
        }

        public IList<T> FindAll<T>()
        {
            try
            {
                string queryName = string.Format("{0}.FindAll", typeof (T).Name);
                return SqlMapper.QueryForList<T>(queryName, null);
            }
            catch (Exception e)
            {
                DalExeption.HandleExcpetion(e.Message, e);
                // This null is only reached if HandleExcpetion returns; Repository.FindAll turns
                // exceptions into an empty list but does not replace a null.
                return null;
            }
        }

        public IList<T> FindById<T>(Guid id)
        {
            try
            {
                string queryName = string.Format("{0}.FindById", typeof (T).Name);
                return SqlMapper.QueryForList<T>(queryName, id);
            }
            catch (Exception e)
            {
                DalExeption.HandleExcpetion(e.Message, e);
                return null;
            }
        }

        public IList<T> FindAll<T>(T entity)
        {
            try
            {
                string queryName = string.Format("{0}.FindAll", typeof(T).Name);
                return SqlMapper.QueryForList<T>(queryName, entity);
            }
            catch (Exception e)
            {
                DalExeption.HandleExcpetion(e.Message, e);
                return null;
            }
        }
        
        public IList<T> Select<T>()
        {
            try
            {
                string queryName = string.Format("{0}.Select", typeof (T).Name);
                return SqlMapper.QueryForList<T>(queryName, null);
            }
            catch (Exception e)
            {
                DalExeption.HandleExcpetion(e.Message, e);
                return null;
            }
        }

        public IList<T> Select<T>(T entity)
        {
            try
            {
                string queryName = string.Format("{0}.Select", typeof(T).Name);
                return SqlMapper.QueryForList<T>(queryName, entity);
            }
            catch (Exception e)
            {
                DalExeption.HandleExcpetion(e.Message, e);
                return null;
            }
        }
        public T GetById<T>(Guid id)
        {
            try
            {
                string queryName = string.Format("{0}.GetById", typeof (T).Name);
                return SqlMapper.QueryForObject<T>(queryName, id);
            }
            catch (Exception e)
            {
                DalExeption.HandleExcpetion(e.Message, e);
                return default(T);
            }
        }

        public void Delete<T>(Guid id)
        {
            try
            {
                // Goes through Ormap instead of SqlMapper, but both are the same object.
                string queryName = string.Format("{0}.Delete", typeof (T).Name);
                ((ISqlMapper) Ormap).Delete(queryName, id);
            }
            catch (Exception e)
            {
                DalExeption.HandleExcpetion(e.Message, e);
            }
        }

        public void DeleteBykeytime<T>(Dictionary<string, object> arg)
        {
            try
            {
                string queryName = string.Format("{0}.Delete", typeof(T).Name);
                ((ISqlMapper) Ormap).Delete(queryName, arg);
            }
            catch (Exception e)
            {
                DalExeption.HandleExcpetion(e.Message, e);
            }
        }

        public void DeleteByAlarmIdAndTime<T>(Dictionary<string, object> arg)
        {
            try
            {
                // Uses the "Deleteall" statement, not "Delete", with a dictionary that holds the
                // alarm Id and MakeTime.
                string queryName = string.Format("{0}.Deleteall", typeof(T).Name);
                ((ISqlMapper) Ormap).Delete(queryName, arg);
            }
            catch (Exception e)
            {
                DalExeption.HandleExcpetion(e.Message, e);
            }
        }

        public ITransaction BeginTransaction()
        {
            // Transaction wraps the mapper's session transaction; disposing it without calling
            // Complete is what decides whether the work is rolled back.
            return new Transaction(SqlMapper.BeginTransaction());
        }

        public object Ormap
        {
            get { return SqlMapper; }
        }
    }
}
