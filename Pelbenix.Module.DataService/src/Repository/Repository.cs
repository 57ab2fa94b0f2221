using System;
using System.Collections.Generic;
using IBatisNet.DataMapper;
using NLog;
using Pelbenix.Bms.DataAccessLayer;

namespace Pelbenix.Module.DataService.MariadbMybatis.Repository
{
    /// <summary>
    /// Base class for the repositories. Writes run inside a transaction and reads go straight to
    /// the unit of work. Every exception is logged and swallowed, so callers never see a database
    /// failure.
    /// </summary>
    internal abstract class Repository : IRepository
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        protected readonly IUnitOfWork Uow;

        protected Repository(IUnitOfWork uow)
        {
            Uow = uow;
        }

        //CRUD:CREATE READ UPDATE DELETE

        public T Add<T>(T entity)
        {
            try
            {
                log.Debug("call Add {0}", entity);
                using (ITransaction trx = Uow.BeginTransaction())
                {
                    Uow.Add(entity);
                    trx.Complete();
                }
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:ADD, entity:{0} ex:{1}", entity, ex);
            }
            return entity;
        }

        public void AddList<T>(IList<T> list)
        {
            try
            {
                log.Debug("call Add list {0}", list);
                // The whole list commits in one transaction. If any item fails, nothing is
                // committed, and only the item count is logged, not the item that failed.
                using (ITransaction trx = Uow.BeginTransaction())
                {
                    // An empty list still opens and completes a transaction with no statements in
                    // it.
                    foreach (T item in list)
                    {
                        Uow.Add(item);
                    }
                    trx.Complete();
                }
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:ADD List, cnt:{0} ex:{1}", list.Count, ex);
            }
        }

        public T Update<T>(T entity)
        {
            try
            {
                log.Debug("call update {0}", entity);
                using (ITransaction trx = Uow.BeginTransaction())
                {
                    Uow.Update(entity);
                    trx.Complete();
                }
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:Update, entity:{0} ex:{1}", entity, ex);
            }
            return entity;
        }

        public T AddOrUpdate<T>(T entity)
        {
            try
            {
                log.Debug("call AddOrUpate {0}", entity);
                using (ITransaction trx = Uow.BeginTransaction())
                {
                    Uow.AddOrUpdate(entity);
                    trx.Complete();
                }
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:ADDOrUpdate, entity:{0} ex:{1}", entity, ex);
            }
            return entity;
        }

        public void AddOrUpdateList<T>(IList<T> list)
        {
            try
            {
                log.Debug("call AddOrUpate list {0}", list);
                using (ITransaction trx = Uow.BeginTransaction())
                {
                    foreach (T obj in list)
                    {
                        Uow.AddOrUpdate(obj);
                    }
                    trx.Complete();
                }
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:ADDOrUpdate List, cnt:{0} ex:{1}", list.Count, ex);
            }
        }

        /// <summary>
        /// On error this returns an empty list, never null, so an empty result and a failed query
        /// look the same.
        /// </summary>
        public IList<T> FindAll<T>()
        {
            try
            {
                return Uow.FindAll<T>();
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:FindAll, type:{0} ex:{1}", typeof (T), ex);
                return new List<T>();
            }
        }

        public IList<T> FindById<T>(Guid id)
        {
            try
            {
                return Uow.FindById<T>(id);
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:FindAll, type:{0} ex:{1}", typeof (T), ex);
                return new List<T>();
            }
        }

        /// <summary>
        /// On error this returns default(T), which for a reference type is the same null as "not
        /// found".
        /// </summary>
        public T GetById<T>(Guid id)
        {
            try
            {
                return Uow.GetById<T>(id);
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:GetById, type:{0}, id:{1}, ex:{2}", typeof (T), id, ex);
                return default(T);
            }
        }

        public void Delete<T>(Guid id)
        {
            try
            {
                using (ITransaction trx = Uow.BeginTransaction())
                {
                    Uow.Delete<T>(id);
                    trx.Complete();
                }
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:Delete, type:{0}, id:{1}, ex:{2}", typeof (T), id, ex);
            }
        }

        public void DeleteByKeytime<T>(Dictionary<string, object> arg)
        {
            try
            {
                using (ITransaction trx = Uow.BeginTransaction())
                {
                    Uow.DeleteBykeytime<T>(arg);
                    trx.Complete();
                }
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:Delete, type:{0}, id:{1}, ex:{2}", typeof(T), arg, ex);
            }
        }

        public void DeleteByAlarmID<T>(Dictionary<string, object> arg)
        {
            try
            {
                using (ITransaction trx = Uow.BeginTransaction())
                {
                    Uow.DeleteByAlarmIdAndTime<T>(arg);
                    trx.Complete();
                }
            }
            catch (Exception ex)
            {
                log.Error("!! DB ERROR - Method:Delete, type:{0}, id:{1}, ex:{2}", typeof(T), arg, ex);
            }
        }

        /// <summary>
        /// The cast assumes the unit of work's Ormap is an ISqlMapper, which is true for the
        /// UnitOfWork in this layer.
        /// </summary>
        protected ISqlMapper GetSession()
        {
            return (ISqlMapper) Uow.Ormap;
        }
    }
}
