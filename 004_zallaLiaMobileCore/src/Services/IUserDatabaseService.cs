/*
 * Declares management of a profile database and per-project SQLite databases. It covers switching
 * the current connection by project ID, and installing a project database from a zip with progress
 * and installed events. It also records last sync info and the current project in the profile
 * database, and deletes, recreates, vacuums and reindexes databases. Project-scoped members take
 * the project ID. PrepareProjectDatabaseForCurrentUser hands back a new sync delta through an out
 * parameter. UpdateAvailableProjectsAsync returns void and reports through its bool callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Database;
using zallaLia.Mobile.Core.ViewModels.Forms;
using zallaLia.Mobile.Core.Utilities;

namespace zallaLia.Mobile.Core.Services
{
    public interface IUserDatabaseService
    {
        IDomeSqliteConnection CurrentDbConnection { get; }
        void SwitchToDatabaseContainingProjectData(int projectID);
        event EventHandler<ExtractProgressEventArgs> DatabaseInstallProgress;
        event EventHandler<FileExtractedEventArgs> DatabaseInstalled;
        void SaveLastSyncInfoInProfileDb (LastSyncInfo lastSyncInfo);
        void SaveCurrentProjectInProfileDb();
        LastSyncInfo GetLastSyncInfofromProfileDb ();
        Task InstallProjectDatabaseFromZip(int projectID, string projectZipPath);
        Project GetProject (int projectID);
        IEnumerable<Project> GetAllProjectsForCurrentUser();
        void DeleteUserProfileAndProjectDatabases();
        void RecreateUserProfileDatabase();
        void UpdateAvailableProjectsAsync(Action<bool> completedAction);
        void PrepareProjectDatabaseForCurrentUser (int projectID, int internalSqliteProjectID, out int newSyncDelta);
        bool ProjectHasBeenSyncedInProfileDb(int projectID);
        bool ProjectDatabaseExists(int projectID);
        void VacuumAndReindex();
        void DeleteExistingDatabase(int projectID);
        void DeleteProjectFiles(int projectID);
    }
}
