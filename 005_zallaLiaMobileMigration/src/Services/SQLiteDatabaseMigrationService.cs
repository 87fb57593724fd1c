/*
 * Brings a SQLite database up to date inside a single transaction. It creates the
 * AppliedMigrations table if it is absent. It then reads the newest recorded hash, asks the
 * locator for the migration that follows it, and applies and records that migration, repeating
 * until the locator reports none remain. A last pass applies any located migration whose hash was
 * never recorded. The private steps share the connection and current hash through fields, which
 * each call replaces; any exception rolls all of it back and is rethrown.
 */
using System;
using System.Linq;
using zallaLia.Mobile.Migration.Database;
using zallaLia.Mobile.Migration.Database.Connections;
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Migration.Services
{
    public class SQLiteDatabaseMigrationService : IMigrateDatabase
    {
        private readonly IMigrationLocator _migrationLocator;
        private ISQLiteDatabaseConnection _migrationConnection;
        private string _currentHash;

        public SQLiteDatabaseMigrationService(IMigrationLocator migrationLocator)
        {
            _migrationLocator = migrationLocator;
        }

        public void PerformOutstandingMigrationsOnDatabase(ISQLiteDatabaseConnection migrationConnection)
        {
            _migrationConnection = migrationConnection;
            try
            {
                // Table creation and every migration run in this one transaction, so a failure
                // leaves the database unchanged.
                _migrationConnection.Execute(Queries.BeginTransaction);
                if (NeedToCreateMigrationTables())
                    CreateMigrationTables();
                // MigrationRequired sets _currentHash, which FindAndApplyMigration reads, so the
                // check must come first on each pass.
                while (MigrationRequired())
                    FindAndApplyMigration();

                CheckIfAllMigrationApplied();
                _migrationConnection.Execute(Queries.CommitTransaction);
            }
            catch (Exception)
            {
                _migrationConnection.Execute(Queries.RollbackTransaction);
                throw;
            }
        }

        /// <summary>
        /// Applies any located migration whose hash is absent from the tracking table, and
        /// records it so it is not applied again.
        /// </summary>
        private void CheckIfAllMigrationApplied()
        {
            var allMigrations = _migrationLocator.GetAllMigrations();

            var appliedMigration = _migrationConnection.Query<AppliedMigration>(Queries.GetAllMigrationHashes).ToList();

            // Hash is the only match: a migration counts as applied if any stored row has the same
            // hash, wherever it sits in the chain.
            var migratiosNotApplied = allMigrations.Where(databaseMigration => appliedMigration.All(x => x.Hash != databaseMigration.Hash)).ToList();

            if (migratiosNotApplied.Any())
            {
                foreach (var databaseMigration in migratiosNotApplied)
                {
                    databaseMigration.SetMigrationConnection(_migrationConnection);
                    databaseMigration.ApplyMigration();
                    _migrationConnection.Execute(Queries.AddMigrationToAppliedMigrationsTable, databaseMigration.Hash);
                }
            }
        }

        private void FindAndApplyMigration()
        {
            var nextMigration = _migrationLocator.GetNextMigrationToApply(_currentHash);

            nextMigration.SetMigrationConnection(_migrationConnection);
            nextMigration.ApplyMigration();

            _migrationConnection.Execute(Queries.AddMigrationToAppliedMigrationsTable,nextMigration.Hash);
            
        }

        private bool MigrationRequired()
        {
            var lastAppliedMigration = _migrationConnection.Query<AppliedMigration>(Queries.GetLastAppliedMigrationHash).SingleOrDefault();

            if (lastAppliedMigration == null)
            {
                // An empty table means nothing has been applied yet, so the locator is asked for
                // the first migration with an empty hash.
                _currentHash = string.Empty;
                return true;
            }

            _currentHash = lastAppliedMigration.Hash;

            return _migrationLocator.AdditionalMigrationExists(lastAppliedMigration.Hash);
        }

        private bool NeedToCreateMigrationTables()
        {
            var result = _migrationConnection.Query<TableInformation>(Queries.GetTableInformation);
            if (!result.Any())
                return true;

            return false;
        }

        private void CreateMigrationTables()
        {
            _migrationConnection.Execute(Queries.CreateMigrationTablesQuery);
        }
    }
}
