/*
 * Base class for one schema migration. Each subclass gives its own hash and its parent's hash, and
 * does its work in ApplyMigration through the connection passed to SetMigrationConnection
 * beforehand.
 */
using System.Linq;
using zallaLia.Mobile.Migration.Database.Connections;

namespace zallaLia.Mobile.Migration.Migrations
{
    public abstract class DatabaseMigration
    {
        protected ISQLiteDatabaseConnection Connection;
        
        public abstract string ParentMigration { get; }
        
        public abstract string Hash { get; }
        
        public abstract void ApplyMigration();

        public void SetMigrationConnection(ISQLiteDatabaseConnection connection)
        {
            Connection = connection;
        }

        protected void ResetProjectSyncDelta()
        {
            Connection.Execute("UPDATE Project SET SyncDelta = 0 ");
        }

        protected bool ColumnExists(string table, string column)
        {
            var columnsInTable = Connection.Query<SQLite.SQLiteConnection.ColumnInfo>("PRAGMA table_info('" + (table ?? string.Empty).Replace("'", "''") + "')");

            return columnsInTable.Any(x => x.Name == column);
        }
    }
}
