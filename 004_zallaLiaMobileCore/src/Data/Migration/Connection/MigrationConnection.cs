/*
 * Adapts an IDomeSqliteConnection to the ISQLiteDatabaseConnection interface that migrations use,
 * passing statements and queries straight through.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Database;
using zallaLia.Mobile.Migration.Database.Connections;

namespace zallaLia.Mobile.Core.Data.Migration.Connection
{
    class MigrationConnection : ISQLiteDatabaseConnection
    {
        private readonly IDomeSqliteConnection _connection;

        public MigrationConnection(IDomeSqliteConnection connection)
        {
            _connection = connection;
        }

        public int Execute(string query, params object[] args)
        {
            // An empty args array picks the overload without parameters, so plain DDL statements
            // such as the migrations' ALTER and CREATE calls go through it; a null args array
            // makes Any() throw.
            return !args.Any() ? _connection.Execute(query) : _connection.Execute(query, args);
        }

        public IEnumerable<TModel> Query<TModel>(string query, params object[] args) where TModel : new()
        {
            return _connection.Query<TModel>(query, args);
        }
    }
}
