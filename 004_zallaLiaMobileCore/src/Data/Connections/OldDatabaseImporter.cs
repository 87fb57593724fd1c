/*
 * Moves data from a single legacy database file into the configuration database and into one user
 * database per profile, then renames the legacy file. ImportAllOldData does nothing unless that
 * file is in the file store. It first migrates the legacy schema through the user database
 * manager, then copies profiles and configuration variables, then fills each profile's database
 * and trims it to that profile. A marker file is written at the start and deleted only after an
 * error-free finish. On the next run its presence sets _resumingfailed, and the partly built
 * databases are deleted before copying again. Each copy attaches the legacy file by its native
 * path and runs in a transaction that is rolled back on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.Plugins.File;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Migration.Connection;
using zallaLia.Mobile.Core.Database;
using zallaLia.Mobile.Migration.Services;

namespace zallaLia.Mobile.Core.Data.Connections
{
    internal class OldDatabaseImporter : DatabaseManagerBase, IOldDatabaseImporter
    {
        private readonly IConfigurationDatabaseManager _configurationDatabase;
        private readonly IUserDatabaseManager _userDatabaseManager;
        private readonly IDomeSqliteConnectionFactory _sqliteConnectionFactory;
        private readonly IMvxFileStore _fileStore;
        private readonly IMigrateDatabase _migrationsService;

        public OldDatabaseImporter(IConfigurationDatabaseManager configurationDatabase, IUserDatabaseManager userDatabaseManager, IDomeSqliteConnectionFactory sqliteConnectionFactory, IMvxFileStore fileStore, IMigrateDatabase migrationsService)
        {
            _configurationDatabase = configurationDatabase;
            _userDatabaseManager = userDatabaseManager;
            _sqliteConnectionFactory = sqliteConnectionFactory;
            _fileStore = fileStore;
            _migrationsService = migrationsService;
        }

        public void ImportAllOldData()
        {
            // With no legacy file, nothing is imported and no marker file is written.
            if (!OldDatabaseExistsInFileStore())
            {
                return;
            }

            // The copies use SELECT *, which inserts columns by position. This relies on the
            // legacy tables having the migrated column layout, so migration must come first.
            EnsureOldDatabaseMigrated();

            // This connection is only used for the UserProfile table checks. The rows are copied
            // through ATTACH on the configuration and user database connections.
            using (var oldDatabaseConnection = _sqliteConnectionFactory.Create(DatabaseConstants.OldDatabaseName))
            {
                const string importindicator = "Importing.txt";
                // The marker is removed only in the finally block when no error was seen. If it is
                // still there, an earlier run threw or stopped before reaching that cleanup.
                if (_fileStore.Exists(importindicator)) /* Indicates last import didnt succeed */
                    _resumingfailed = true;
                else
                    _fileStore.WriteFile(importindicator, "Data"); /* lets indicate we're importing from old DB (txt contents doesnt matter) */
                try
                {
                    // The order matters: ImportUserData reads profiles from the configuration
                    // database, so they must be copied there first.
                    ImportUserProfilesAndConfiguration(oldDatabaseConnection);
                    ImportUserData(oldDatabaseConnection);
                    // The rename happens only after both imports return. If either throws, the
                    // legacy file stays in place and is found again on the next run.
                    RenameOldDatabase();
                }
                catch (Exception)
                {
                    // Recording the error keeps the marker file, so the next run treats the import
                    // as resumed and clears partial databases first.
                    _errorSeen = true;
                    throw;
                }
                finally
                {
                    // This runs on success and on failure, releasing whichever profile database
                    // was switched to last.
                    _userDatabaseManager.CloseUserDatabaseConnection();
                    if (!_errorSeen)
                        _fileStore.DeleteFile(importindicator);
                }
            }
        }

        private void EnsureOldDatabaseMigrated()
        {
            // Points the user database manager at the legacy file so the migration service works
            // on it. Afterwards the manager's connection to that file is closed before the import
            // opens its own.
            _userDatabaseManager.SwitchToUserProfileDatabase(DatabaseConstants.OldDatabaseName);
            _migrationsService.PerformOutstandingMigrationsOnDatabase(new MigrationConnection(_userDatabaseManager.Connection));
            _userDatabaseManager.CloseUserDatabaseConnection();
        }

        private bool OldDatabaseExistsInFileStore()
        {
            return _fileStore.Exists(DatabaseConstants.OldDatabaseName);
        }

        /// <summary>
        /// The presence of a UserProfile table is taken as the sign that the legacy file holds data
        /// worth importing.
        /// </summary>
        private bool DatabaseHasData(IDomeSqliteConnection oldDatabaseConnection)
        {
            return TableExistsInDatabase(oldDatabaseConnection, "UserProfile");
        }

        private void RenameOldDatabase()
        {
            // If the move succeeds, the legacy name is also deleted. If it fails, the exception
            // aborts the import and leaves both the marker file and the legacy database where they
            // are.
            if (_fileStore.TryMove(DatabaseConstants.OldDatabaseName, DatabaseConstants.OldDatabaseRenamedName, false))
            {
                _fileStore.DeleteFile(DatabaseConstants.OldDatabaseName);
                return;
            }
            throw new Exception("Problem making a backup of the old database before deletion");
        }

        /// <summary>
        /// _resumingfailed is set when the marker file was found at the start of ImportAllOldData.
        /// _errorSeen is set when the import throws and decides whether the marker is deleted.
        /// </summary>
        private bool _resumingfailed;
        private bool _errorSeen;

        private void ImportUserData(IDomeSqliteConnection oldDatabase)
        {
            if (!DatabaseHasData(oldDatabase))
            {
                return;
            }

            // Reads every profile now in the configuration database, including the ones copied
            // just before.
            var profiles = GetAllUserProfilesFromConfigurationDatabase();
            foreach (var profile in profiles)
            {
                // Only when resuming: removes this profile's database file left by the interrupted
                // run, so the copy starts from an empty database instead of adding the rows a
                // second time.
                if (_resumingfailed && _fileStore.Exists(profile.GetDatabaseKey)) //Delete any partially created DBs
                    _fileStore.DeleteFile(profile.GetDatabaseKey);

                // Switching and then migrating gives the profile database its current schema
                // before any rows are inserted.
                _userDatabaseManager.SwitchToUserProfileDatabase(profile.GetDatabaseKey);
                _userDatabaseManager.MigrateUserDatabaseIfRequired();

                var nativeOldDatabasePath = GetNativePathForOldDatabase();
                try
                {
                    // ATTACH is issued before BeginTransaction because SQLite does not allow
                    // attaching a database inside an open transaction.
                    _userDatabaseManager.Connection.Execute("ATTACH DATABASE ? AS OldDatabase", nativeOldDatabasePath);
                    _userDatabaseManager.Connection.BeginTransaction();
                    // Every legacy row is copied, then rows for other profiles are removed, all in
                    // one transaction. A failure therefore leaves none of the copied rows behind.
                    CopyAllDataToUserDatabase();
                    TrimDataToProfile(profile);
                    _userDatabaseManager.Connection.Commit();
                    _userDatabaseManager.Connection.Execute("DETACH OldDatabase");
                }
                catch (Exception)
                {
                    // Rollback undoes both the copy and the trim. Rethrowing stops the loop, so
                    // later profiles are not imported in this run.
                    _userDatabaseManager.Connection.Rollback();
                    throw;
                }
            }
        }

        private void TrimDataToProfile(UserProfile profile)
        {
            // For example, if profile.ID is 3, only Project rows with UserProfileID 3 remain. Rows
            // in other tables that belong to removed projects are not deleted here.
            _userDatabaseManager.Connection.Execute("DELETE FROM Project WHERE Project.UserProfileID <> ?", profile.ID);
            // Sets SyncDelta to 0 on every project that remains after the trim.
            _userDatabaseManager.Connection.Execute("UPDATE Project SET SyncDelta = 0");
        }

        /// <summary>
        /// Copies each listed table in full from the attached legacy database. The list and the
        /// column layouts have to match the user database schema, because each statement inserts by
        /// column position.
        /// </summary>
        private void CopyAllDataToUserDatabase()
        {
            _userDatabaseManager.Connection.Execute("INSERT INTO DashboardRole SELECT * FROM OldDatabase.DashboardRole");
            _userDatabaseManager.Connection.Execute("INSERT INTO DashboardUser SELECT * FROM OldDatabase.DashboardUser");
            _userDatabaseManager.Connection.Execute("INSERT INTO HotspotOptionGroupValueMapping SELECT * FROM OldDatabase.HotspotOptionGroupValueMapping");
            _userDatabaseManager.Connection.Execute("INSERT INTO MarkupFile SELECT * FROM OldDatabase.MarkupFile");
            _userDatabaseManager.Connection.Execute("INSERT INTO MobileDashboard SELECT * FROM OldDatabase.MobileDashboard");
            _userDatabaseManager.Connection.Execute("INSERT INTO MobileDashboardValue SELECT * FROM OldDatabase.MobileDashboardValue");
            _userDatabaseManager.Connection.Execute("INSERT INTO MobileDashboardWidget SELECT * FROM OldDatabase.MobileDashboardWidget");
            _userDatabaseManager.Connection.Execute("INSERT INTO MobileDashboardWidgetField SELECT * FROM OldDatabase.MobileDashboardWidgetField");
            _userDatabaseManager.Connection.Execute("INSERT INTO MobileDashboardWidgetRecordDefinition SELECT * FROM OldDatabase.MobileDashboardWidgetRecordDefinition");
            _userDatabaseManager.Connection.Execute("INSERT INTO OptionGroup SELECT * FROM OldDatabase.OptionGroup");
            _userDatabaseManager.Connection.Execute("INSERT INTO OptionGroupValue SELECT * FROM OldDatabase.OptionGroupValue");
            _userDatabaseManager.Connection.Execute("INSERT INTO OptionGroupValueMapping SELECT * FROM OldDatabase.OptionGroupValueMapping");
            _userDatabaseManager.Connection.Execute("INSERT INTO Plan SELECT * FROM OldDatabase.Plan");
            _userDatabaseManager.Connection.Execute("INSERT INTO PlanHotspot SELECT * FROM OldDatabase.PlanHotspot");
            _userDatabaseManager.Connection.Execute("INSERT INTO PlanHotspotPathPoint SELECT * FROM OldDatabase.PlanHotspotPathPoint");
            _userDatabaseManager.Connection.Execute("INSERT INTO PlanLink SELECT * FROM OldDatabase.PlanLink");
            _userDatabaseManager.Connection.Execute("INSERT INTO PlanOptionGroupValueMapping SELECT * FROM OldDatabase.PlanOptionGroupValueMapping");
            _userDatabaseManager.Connection.Execute("INSERT INTO Project SELECT * FROM OldDatabase.Project");
            _userDatabaseManager.Connection.Execute("INSERT INTO ProjectUser SELECT * FROM OldDatabase.ProjectUser");
            _userDatabaseManager.Connection.Execute("INSERT INTO ProjectUserRole SELECT * FROM OldDatabase.ProjectUserRole");
            _userDatabaseManager.Connection.Execute("INSERT INTO Record SELECT * FROM OldDatabase.Record");
            _userDatabaseManager.Connection.Execute("INSERT INTO RecordComment SELECT * FROM OldDatabase.RecordComment");
            _userDatabaseManager.Connection.Execute("INSERT INTO RecordDefinition SELECT * FROM OldDatabase.RecordDefinition");
            _userDatabaseManager.Connection.Execute("INSERT INTO RecordDefinitionView SELECT * FROM OldDatabase.RecordDefinitionView");
            _userDatabaseManager.Connection.Execute("INSERT INTO RecordDefinitionViewClosedStatus SELECT * FROM OldDatabase.RecordDefinitionViewClosedStatus");
            _userDatabaseManager.Connection.Execute("INSERT INTO RecordDefinitionViewOtherField SELECT * FROM OldDatabase.RecordDefinitionViewOtherField");
            _userDatabaseManager.Connection.Execute("INSERT INTO RecordDefinitionViewSection SELECT * FROM OldDatabase.RecordDefinitionViewSection");
            _userDatabaseManager.Connection.Execute("INSERT INTO RecordDefinitionViewSectionField SELECT * FROM OldDatabase.RecordDefinitionViewSectionField");
            _userDatabaseManager.Connection.Execute("INSERT INTO RecordField SELECT * FROM OldDatabase.RecordField");
            _userDatabaseManager.Connection.Execute("INSERT INTO RecordFieldDefinition SELECT * FROM OldDatabase.RecordFieldDefinition");
            _userDatabaseManager.Connection.Execute("INSERT INTO RecordFieldOptionValue SELECT * FROM OldDatabase.RecordFieldOptionValue");
            _userDatabaseManager.Connection.Execute("INSERT INTO RecordFieldSignature SELECT * FROM OldDatabase.RecordFieldSignature");
            _userDatabaseManager.Connection.Execute("INSERT INTO RecordFile SELECT * FROM OldDatabase.RecordFile");
            _userDatabaseManager.Connection.Execute("INSERT INTO RecordFrame SELECT * FROM OldDatabase.RecordFrame");
            _userDatabaseManager.Connection.Execute("INSERT INTO RecordFrameSignatureValue SELECT * FROM OldDatabase.RecordFrameSignatureValue");
            _userDatabaseManager.Connection.Execute("INSERT INTO RecordFrameValue SELECT * FROM OldDatabase.RecordFrameValue");
            _userDatabaseManager.Connection.Execute("INSERT INTO Role SELECT * FROM OldDatabase.Role");
            _userDatabaseManager.Connection.Execute("INSERT INTO RoleOptionGroup SELECT * FROM OldDatabase.RoleOptionGroup");
            _userDatabaseManager.Connection.Execute("INSERT INTO RoleRecordDefinition SELECT * FROM OldDatabase.RoleRecordDefinition");
            _userDatabaseManager.Connection.Execute("INSERT INTO RoleValue SELECT * FROM OldDatabase.RoleValue");
            _userDatabaseManager.Connection.Execute("INSERT INTO Workflow SELECT * FROM OldDatabase.Workflow");
            _userDatabaseManager.Connection.Execute("INSERT INTO WorkflowChoice SELECT * FROM OldDatabase.WorkflowChoice");
            _userDatabaseManager.Connection.Execute("INSERT INTO WorkflowForm SELECT * FROM OldDatabase.WorkflowForm");
            _userDatabaseManager.Connection.Execute("INSERT INTO WorkflowFormField SELECT * FROM OldDatabase.WorkflowFormField");
            _userDatabaseManager.Connection.Execute("INSERT INTO WorkflowFormSection SELECT * FROM OldDatabase.WorkflowFormSection");
            _userDatabaseManager.Connection.Execute("INSERT INTO WorkflowNode SELECT * FROM OldDatabase.WorkflowNode");
            _userDatabaseManager.Connection.Execute("INSERT INTO WorkflowNodeRelationship SELECT * FROM OldDatabase.WorkflowNodeRelationship");
            _userDatabaseManager.Connection.Execute("INSERT INTO WorkflowRole SELECT * FROM OldDatabase.WorkflowRole");
            _userDatabaseManager.Connection.Execute("INSERT INTO WorkflowVersion SELECT * FROM OldDatabase.WorkflowVersion");
        }

        /// <summary>
        /// When resuming, the configuration database is closed, its file deleted and an empty
        /// schema recreated. Profiles and variables are then copied into empty tables.
        /// </summary>
        private void ImportUserProfilesAndConfiguration(IDomeSqliteConnection oldDatabase)
        {
            if (_resumingfailed) //Delete any partially created DBs
            {
                _configurationDatabase.CloseConnection();
                _fileStore.DeleteFile(DatabaseConstants.ConfigurationDatabaseName);
                _configurationDatabase.EnsureConfigurationDatabaseSetup();
            }
            // The resume cleanup runs before this check, so a legacy file without a UserProfile
            // table still ends up with a fresh, empty configuration database.
            if (!DatabaseHasData(oldDatabase))
            {
                return;
            }

            var nativeOldDatabasePath = GetNativePathForOldDatabase();

            try
            {
                _configurationDatabase.Connection.Execute("ATTACH DATABASE ? AS OldDatabase", nativeOldDatabasePath);
                _configurationDatabase.Connection.BeginTransaction();
                // Profiles and configuration variables are committed together or not at all.
                _configurationDatabase.Connection.Execute("INSERT INTO UserProfile SELECT * FROM OldDatabase.UserProfile");
                _configurationDatabase.Connection.Execute("INSERT INTO ConfigurationVariable SELECT * FROM OldDatabase.ConfigurationVariable");
                _configurationDatabase.Connection.Commit();
                _configurationDatabase.Connection.Execute("DETACH OldDatabase");
            }
            catch (Exception)
            {
                _configurationDatabase.Connection.Rollback();
                throw;
            }
        }

        private IEnumerable<UserProfile> GetAllUserProfilesFromConfigurationDatabase()
        {
            // The query is run on the configuration database, not on the legacy file.
            return _configurationDatabase.Connection.Query<UserProfile>("SELECT * FROM UserProfile");
        }

        private string GetNativePathForOldDatabase()
        {
            // ATTACH is resolved by SQLite against the file system, so it needs the native path
            // rather than the file store's name for the file.
            return _fileStore.NativePath(DatabaseConstants.OldDatabaseName);
        }
    }
}
