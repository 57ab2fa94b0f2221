/*
 * Storage session offering generic add, update, upsert and delete, lookups by Guid, two keyed
 * deletes taking Dictionary<string, object> arguments, transactions, and table creation and
 * removal; Ormap exposes the underlying mapper typed as object.
 */
namespace Pelbenix.Bms.DataAccessLayer
{
    using Domain;
    using System;
    using System.Collections.Generic;


    public interface IUnitOfWork
    {
        object Ormap { get; }

        void Add<T>(T value);
        void Update<T>(T value);
        void AddOrUpdate<T>(T entity);
        void Delete<T>(T entity);
        void DeleteBykeytime<T>(Dictionary<string, Object> arg);
        void DeleteByAlarmIdAndTime<T>(Dictionary<string, Object> arg);
        IList<T> FindAll<T>();
        T GetById<T>(Guid id);
        IList<T> FindById<T>(Guid id);
        void Delete<T>(Guid id);

        IList<T> Select<T>();

        ITransaction BeginTransaction();

        void CreateTable();
        void DropTable();
    }

}
