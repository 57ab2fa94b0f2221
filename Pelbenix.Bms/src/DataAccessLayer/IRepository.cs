/*
 * Generic persistence contract shared by every repository: add, update or upsert single items and
 * lists, read all or by Guid, and delete by Guid.
 */
namespace Pelbenix.Bms.DataAccessLayer
{
    using System;
    using System.Collections.Generic;

    public interface IRepository
    {
        T Add<T>(T entity);
        void AddList<T>(IList<T> list);
        T Update<T>(T entity);
        T AddOrUpdate<T>(T entity);

        void AddOrUpdateList<T>(IList<T> list);
        IList<T> FindAll<T>();
        IList<T> FindById<T>(Guid id);
        T GetById<T>(Guid id);
        void Delete<T>(Guid id);
    }


}
