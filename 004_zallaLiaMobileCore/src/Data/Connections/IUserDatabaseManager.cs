/*
 * Manages per-user databases and per-project databases identified by a user database key plus a
 * project ID. It switches the active connection, checks whether databases exist, deletes them and
 * clears the project binary cache. It also installs a project database from a zip and updates a
 * project's internal SQLite ID. Migration events come from the inherited interfaces, and the
 * installs raise progress and completion events.
 */
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Database;
using zallaLia.Mobile.Core.Utilities;
using System;

namespace zallaLia.Mobile.Core.Data.Connections
{
	public interface IUserDatabaseManager : IUserDatabaseMigrate, INotifyMigrationStatus
	{
		IDomeSqliteConnection Connection { get; }
		string DatabaseName { get; }
		void SwitchToUserProfileDatabase(string databaseKey);
		void SwitchToDatabaseContainingProjectData(string userDatabaseKey, int projectID);
		bool ProjectDatabaseExists(string userDatabaseKey, int projectID);
		void CloseUserDatabaseConnection();
		void DeleteUserDatabase(string userDatabaseKey);
		void DeleteProjectDatabase(string userDatabaseKey, int projectID);
		void DeleteAllProjectDatabasesForUser(string userDatabaseKey);
        void ClearProjectBinaryCache();
        bool UseSideLoadFolder { get; set; }
        IDomeSqliteConnection GetUserDatabaseConnectionForKey(string userDatabaseKey, int projectID);
		string GetProjectDatabaseKey(string userDatabaseKey, int projectID);
		/// <summary>
		/// Install progress and completion are reported through DatabaseInstallProgress and
		/// DatabaseInstalled below.
		/// </summary>
		void InstallProjectDatabaseFromZip(string userDatabaseKey, int projectID, string projectZipPath);
		void UpdateInternalSqliteProjectID(int projectID, int oldInternalSqliteProjectID,
			int newInternalSqliteProjectID);

		event EventHandler<ExtractProgressEventArgs> DatabaseInstallProgress;
		event EventHandler<FileExtractedEventArgs> DatabaseInstalled;
		bool ProjectHasBeenSyncedInDatabase(int internalSqliteProjectID);
		void DeleteProjectFiles(int projectID);
	}
}
