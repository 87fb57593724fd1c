/*
 * Finds every concrete DatabaseMigration subclass in the assembly that holds Record and builds
 * each one through the MvvmCross IoC container. Each migration is indexed by its ParentMigration
 * hash, so the migration to run next is found from the hash of the one last applied. Loading
 * happens once, either when LoadMigrations is called or lazily on the first lookup, and
 * MigrationsLoaded stops it from repeating.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore;
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration
{
    public class MigrationLocator : IMigrationLocator
    {
        /// <summary>
        /// Keyed by ParentMigration rather than Hash, so each key points forward to the migration
        /// that follows that parent.
        /// </summary>
        private readonly Dictionary<string, DatabaseMigration> _migrations = new Dictionary<string, DatabaseMigration>();
        public bool MigrationsLoaded { get; private set; }

        public void LoadMigrations()
        {
            if (MigrationsLoaded)
            {
                return;
            }

            var myAssembly = typeof(Data.Records.Record).GetTypeInfo().Assembly;
            var migrations = myAssembly.GetTypes().Where(type => type.GetTypeInfo().IsClass
                                                         && !type.GetTypeInfo().IsAbstract
                                                         && type.GetTypeInfo().IsSubclassOf(typeof(DatabaseMigration)));

            foreach (var migration in migrations)
            {
                var dbMigration = (DatabaseMigration)Mvx.IocConstruct(migration);
                // Dictionary.Add throws if two migrations declare the same ParentMigration, so
                // each parent hash may have only one child.
                _migrations.Add(dbMigration.ParentMigration, dbMigration);
            }

            // Set only after every migration is built, so if a constructor throws, the flag stays
            // false and the next call loads again.
            MigrationsLoaded = true;
        }

        public IEnumerable<DatabaseMigration> GetAllMigrations()
        {
            CheckMigrationsLoaded();
            return _migrations.Values;
        }

        public bool AdditionalMigrationExists(string lastAppliedMigrationHash)
        {
            CheckMigrationsLoaded();
            return _migrations.ContainsKey(lastAppliedMigrationHash);
        }

        public DatabaseMigration GetNextMigrationToApply(string lastAppliedMigrationHash)
        {
            CheckMigrationsLoaded();
            // The indexer throws KeyNotFoundException when nothing follows this hash, so callers
            // check AdditionalMigrationExists first. For example, the key
            // F04EE64943700BAE8663826AC853411E (the Hash of _31_ProgressIndicators) returns
            // _30_AddSyncIDForRecordDefinition.
            return _migrations[lastAppliedMigrationHash];
        }

        private void CheckMigrationsLoaded()
        {
            if (!MigrationsLoaded)
            {
                LoadMigrations();
            }
        }
    }
}
