/*
 * Enumerable over records of one type that runs its query only when enumerated. It asks for the ID
 * parameter at that moment, so the ID can change after construction. Before the rows are handed
 * out, each loaded record is passed with the same connection to the base class's FillLazyLoaders.
 * Every new enumeration queries the database again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using zallaLia.Mobile.Core.Database;

namespace zallaLia.Mobile.Core.Data
{
    internal class LazyLoader<TModel> : LazyLoader, IEnumerable<TModel> where TModel : IRecord, new()
    {
        private readonly IDomeSqliteConnection _connection;
        private readonly string _query;
        private readonly Func<int> _getIdAction;

        public LazyLoader(IDomeSqliteConnection connection, string query, Func<int> getIdAction)
        {
            _connection = connection;
            _query = query;
            _getIdAction = getIdAction;
        }

        public IEnumerator<TModel> GetEnumerator()
        {
            var lazyRecords = _connection.Query<TModel>(_query, _getIdAction());
            foreach (var lazyRecord in lazyRecords)
            {
                FillLazyLoaders(lazyRecord, _connection);
            }
            return (IEnumerator<TModel>)lazyRecords.GetEnumerator();
        }
        
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
