/*
 * Contract for bringing a database up to date over a connection.
 */
using zallaLia.Mobile.Migration.Database.Connections;

namespace zallaLia.Mobile.Migration.Services
{
    public interface IMigrateDatabase
    {
        void PerformOutstandingMigrationsOnDatabase(ISQLiteDatabaseConnection migrationConnection);
    }
}
