/*
 * Declares the sqlite-net SQLiteConnection members the app calls, with the same signatures.
 * DomeSqliteConnection meets it by inheriting SQLiteConnection, and callers can depend on the
 * interface. It extends IDisposable, so whoever opens a connection should dispose or Close it.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace zallaLia.Mobile.Core.Database
{
    /// <summary>
    /// The sqlite-net connection members the app uses, so a connection can be passed around by
    /// interface.
    /// </summary>
    public interface IDomeSqliteConnection : IDisposable
    {
        string DatabasePath { get; }
        bool IsInTransaction { get; }

        /// <summary>
        /// The query methods bind ? placeholders in order from args, as CalendarService does when
        /// it passes the project ID.
        /// </summary>
        List<T> Query<T>(string query, params object[] args) where T : new();
        List<object> Query(TableMapping map, string query, params object[] args);
        IEnumerable<T> DeferredQuery<T>(string query, params object[] args) where T : new();
        int Execute(string query, params object[] args);
        T ExecuteScalar<T>(string query, params object[] args);

        int Insert(object obj);
        int Insert(object obj, Type objType);
        int Update(object obj);
        int Update(object obj, Type objType);
        int Delete<T>(object primaryKey);
        TableQuery<T> Table<T>() where T : new();
        CreateTableResult CreateTable<T>(CreateFlags createFlags = CreateFlags.None);
        TableMapping GetMapping(Type type, CreateFlags createFlags = CreateFlags.None);

        /// <summary>
        /// BeginTransaction, Commit and Rollback bracket one transaction. SaveTransactionPoint
        /// returns a savepoint name, which Release later takes back to end that nested point.
        /// </summary>
        void BeginTransaction();
        void Commit();
        void Rollback();
        string SaveTransactionPoint();
        void Release(string savepoint);

        void Close();
    }
}
