/*
 * Finds migrations and walks their chain: from the last applied hash it says whether another
 * follows and returns it.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Migration.Migrations
{
    public interface IMigrationLocator
    {
        bool MigrationsLoaded { get; }
        void LoadMigrations();
        DatabaseMigration GetNextMigrationToApply(string lastAppliedMigrationHash);
        IEnumerable<DatabaseMigration> GetAllMigrations();
        bool AdditionalMigrationExists(string lastAppliedMigrationHash);
    }
}
