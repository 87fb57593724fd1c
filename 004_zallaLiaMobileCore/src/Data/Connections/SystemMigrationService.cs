/*
 * Runs the startup sequence: configuration schema setup first, then the legacy import, and reports
 * the outcome through events. MigrationCompleted fires only if both steps return. An exception
 * from either step goes to MigrationError subscribers as its message inside a MigrationReport, and
 * is rethrown only when no handler is attached.
 */
using System;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Data.Connections
{
    internal class SystemMigrationService : DatabaseManagerBase, ISystemMigrationService, INotifyMigrationStatus
    {
        private readonly IConfigurationDatabaseManager _configurationDatabase;
        private readonly IOldDatabaseImporter _oldDatabaseImporter;

        public event MigrationComplete MigrationCompleted;
        public event MigrationError MigrationError;

        public SystemMigrationService(IConfigurationDatabaseManager configurationDatabase, IOldDatabaseImporter oldDatabaseImporter)
        {
            _configurationDatabase = configurationDatabase;
            _oldDatabaseImporter = oldDatabaseImporter;
        }

        public void PerformSystemMigration()
        {
            try
            {
                _configurationDatabase.EnsureConfigurationDatabaseSetup();
                _oldDatabaseImporter.ImportAllOldData();
                if (MigrationCompleted != null) MigrationCompleted();
            }
            catch (Exception ex)
            {
                // Only the exception message is passed on; the exception object and its stack
                // trace are not.
                if (MigrationError != null) MigrationError(new MigrationReport { Error = ex.Message });
                else throw;
            }
        }
    }
}
