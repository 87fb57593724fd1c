/*
 * Manages a per-user profile database and separate per-project databases. The database manager
 * holds one active connection at a time, and the repositories used here read and write through it,
 * so most methods first switch to the profile or project database. The service installs project
 * databases from zip archives on a background task and relays the progress and completion events.
 * It also prepares a downloaded project database for the current profile and refreshes the stored
 * project list from the remote API. Every database is found through a key read from the current
 * profile when the service is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Connections;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Database;
using zallaLia.Mobile.Core.Errors;
using zallaLia.Mobile.Core.Network;
using zallaLia.Mobile.Core.RemoteApi.Projects;
using zallaLia.Mobile.Core.Utilities;

namespace zallaLia.Mobile.Core.Services
{
    public class UserDatabaseService : IUserDatabaseService
    {
        public event EventHandler<ExtractProgressEventArgs> DatabaseInstallProgress;
        public event EventHandler<FileExtractedEventArgs> DatabaseInstalled;

        private readonly ISessionContext _sessionContext;
        private readonly IUserDatabaseManager _userDatabaseManager;
        private readonly ILastSyncInfoRepository _lastSyncInfoRepo;
        private readonly IRemoteApi _remoteApi;
        private readonly IRepository<Project> _projectRepo;
        /// <summary>
        /// This key is read once in the constructor, so a later change of current profile does not
        /// change which databases this instance uses.
        /// </summary>
        private readonly string _userDatabaseKey;
        private readonly IErrorHandler _errorHandler;

        public UserDatabaseService(ISessionContext sessionContext,
            IUserDatabaseManager userDatabaseManager,
            ILastSyncInfoRepository lastSyncInfoRepo,
            IRepository<Project> projectRepo,
            IRemoteApi remoteApi,
            IErrorHandler errorHandler)
        {
            _sessionContext = sessionContext;
            _userDatabaseManager = userDatabaseManager;
            _lastSyncInfoRepo = lastSyncInfoRepo;
            _projectRepo = projectRepo;
            _remoteApi = remoteApi;
            _userDatabaseKey = sessionContext.CurrentProfile.GetDatabaseKey;
            _errorHandler = errorHandler;
        }

        public void SwitchToDatabaseContainingProjectData(int projectID)
        {
            _userDatabaseManager.SwitchToDatabaseContainingProjectData(_userDatabaseKey, projectID);
            // Migration runs after the switch, so it applies to the project database that was just
            // made active.
            _userDatabaseManager.MigrateUserDatabaseIfRequired();
        }

        public LastSyncInfo GetLastSyncInfofromProfileDb()
        {
            _userDatabaseManager.SwitchToUserProfileDatabase(_userDatabaseKey);
            return _lastSyncInfoRepo.Get();
        }

        public void SaveLastSyncInfoInProfileDb(LastSyncInfo lastSyncInfo)
        {
            _userDatabaseManager.SwitchToUserProfileDatabase(_userDatabaseKey);
            _lastSyncInfoRepo.Save(lastSyncInfo);
        }

        public void SaveCurrentProjectInProfileDb()
        {
            _userDatabaseManager.SwitchToUserProfileDatabase(_userDatabaseKey);
            _projectRepo.Save(_sessionContext.CurrentProject);
        }

        public Project GetProject(int projectID)
        {
            // No database switch happens here, so the lookup uses whichever database is active.
            // PrepareProjectDatabaseForCurrentUser calls it right after switching to the project
            // database.
            return _projectRepo.Get("projectID", projectID);
        }

        public IEnumerable<Project> GetAllProjectsForCurrentUser()
        {
            _userDatabaseManager.SwitchToUserProfileDatabase(_userDatabaseKey);
            // Filtering on the current profile's ID leaves out projects that belong to other
            // profiles.
            var projects = from project in _projectRepo.All
                where project.UserProfileID == _sessionContext.CurrentProfile.ID
                select project;
            return projects.ToArray();
        }

        private void DeleteProjectForCurrentUser()
        {
            _userDatabaseManager.SwitchToUserProfileDatabase(_userDatabaseKey);
            var projects = from project in _projectRepo.All
                where project.UserProfileID == _sessionContext.CurrentProfile.ID
                select project;
            // The query is turned into an array with ToArray before deleting, so the deletes do
            // not run while the repository sequence is still being read.
            foreach (var project in projects.ToArray())
            {
                _projectRepo.Delete(project.ID);
            }
        }

        public IDomeSqliteConnection CurrentDbConnection
        {
            get { return _userDatabaseManager.Connection; }
        }

        public Task InstallProjectDatabaseFromZip(int projectID, string projectZipPath)
        {
            return Task.Run(() =>
            {
                try
                {
                    // The handlers are attached only for this install and removed in finally, even
                    // when the install throws, so repeated installs do not pile up duplicate
                    // handlers.
                    _userDatabaseManager.DatabaseInstallProgress += OnDatabaseInstallProgress;
                    _userDatabaseManager.DatabaseInstalled += OnDatabaseInstalled;
                    _userDatabaseManager.InstallProjectDatabaseFromZip(_userDatabaseKey, projectID, projectZipPath);
                }
                finally
                {
                    _userDatabaseManager.DatabaseInstallProgress -= OnDatabaseInstallProgress;
                    _userDatabaseManager.DatabaseInstalled -= OnDatabaseInstalled;
                }
            });
        }

        public void PrepareProjectDatabaseForCurrentUser(int projectID, int internalSqliteProjectID, out int newSyncDelta)
        {
            SwitchToDatabaseContainingProjectData(projectID);
            var project = GetProject(projectID);
            newSyncDelta = project.SyncDelta;
            // A sync delta of 0 means the downloaded database has no data for this project. The
            // database is deleted, the error is reported, and the caller receives 0 through
            // newSyncDelta.
            if (newSyncDelta == 0)
            {
                // Downloaded project binary doesn't contain data for this project. Delete everything and log it
                _userDatabaseManager.DeleteProjectDatabase(_userDatabaseKey, projectID);
                _errorHandler.ReportExceptionToRaygun(new Exception(string.Format("The project binary downloaded for project {0} did not contain data for this project.", projectID)));
                return;
            }

            var downloadedDbKey = _userDatabaseManager.GetProjectDatabaseKey(_userDatabaseKey, projectID);
            _userDatabaseManager.MigrateUserDatabaseIfRequired();
            // The profile link and internal ID are updated only when the active database is the
            // downloaded one. The local ID is read before saving and passed along with the new
            // internal ID.
            if (_userDatabaseManager.DatabaseName == downloadedDbKey)
            {
                project.UserProfileID = _sessionContext.CurrentProfile.ID;
                var oldLocalProjectID = project.ID;
                _projectRepo.Save(project);
                _userDatabaseManager.UpdateInternalSqliteProjectID(projectID, oldLocalProjectID, internalSqliteProjectID);
            }
        }

        public void DeleteUserProfileAndProjectDatabases()
        {
            _userDatabaseManager.DeleteUserDatabase(_userDatabaseKey);
            _userDatabaseManager.DeleteAllProjectDatabasesForUser(_userDatabaseKey);
        }

        public void RecreateUserProfileDatabase()
        {
            _userDatabaseManager.SwitchToUserProfileDatabase(_userDatabaseKey);
            _userDatabaseManager.MigrateUserDatabaseIfRequired();
        }

        public void UpdateAvailableProjectsAsync(Action<bool> completedAction)
        {
            _remoteApi.GetProjects(response =>
            {
                // Only a successful response updates the profile database, but completedAction is
                // called in every case with the outcome.
                var isSuccess = response.ConnectionState == ConnectionState.Success;
                if (isSuccess)
                {
                    SaveAvailableProjectsInProfileDb(response.Response.Projects);
                }
                completedAction.Invoke(isSuccess);
            });
        }

        private void SaveAvailableProjectsInProfileDb(IEnumerable<ApiProject> projects)
        {
            // Loading the existing projects also switches to the profile database, so the saves
            // below are written there.
            var existingProjects = GetAllProjectsForCurrentUser().ToList();

            foreach (var project in projects)
            {
                // Projects are matched on the server's ProjectID, not the local ID. A known
                // project gets its account name, name and archived flag refreshed, and an unknown
                // one is added for the current profile. Stored projects that are missing from the
                // response are left in place.
                var dbProject = existingProjects.FirstOrDefault(existing => existing.ProjectID == project.ProjectID);

                if (dbProject == null)
                {
                    dbProject = new Project
                    {
                        AccountName = project.AccountName,
                        ProjectID = project.ProjectID,
                        Name = project.Name,
                        UserProfileID = _sessionContext.CurrentProfile.ID,
                        IsArchived = project.IsArchived
                    };
                }
                else
                {
                    dbProject.AccountName = project.AccountName;
                    dbProject.Name = project.Name;
                    dbProject.IsArchived = project.IsArchived;
                }

                _projectRepo.Save(dbProject);
            }
        }

        /// <summary>
        ///     Does the profile db contain data for this project.
        /// </summary>
        public bool ProjectHasBeenSyncedInProfileDb(int internalSqliteProjectID)
        {
            _userDatabaseManager.SwitchToUserProfileDatabase(_userDatabaseKey);
            // The check runs against the profile database that was just made active.
            return _userDatabaseManager.ProjectHasBeenSyncedInDatabase(internalSqliteProjectID);
        }

        public bool ProjectDatabaseExists(int projectID)
        {
            return _userDatabaseManager.ProjectDatabaseExists(_userDatabaseKey, projectID);
        }

        public void VacuumAndReindex()
        {
            // Both commands run on whichever database is active: VACUUM rebuilds the database file
            // and REINDEX rebuilds its indexes.
            _userDatabaseManager.Connection.Execute("VACUUM;");
            _userDatabaseManager.Connection.Execute("REINDEX");
        }

        public void DeleteExistingDatabase(int projectID)
        {
            _userDatabaseManager.DeleteProjectDatabase(_userDatabaseKey, projectID);
        }

        public void DeleteProjectFiles(int projectID)
        {
            // Switches to the project's database first, so the file deletion runs through that
            // project's connection.
            _userDatabaseManager.SwitchToDatabaseContainingProjectData(_userDatabaseKey, projectID);
            _userDatabaseManager.DeleteProjectFiles(projectID);
        }

        private void OnDatabaseInstallProgress(object sender, ExtractProgressEventArgs args)
        {
            // Relays the manager's event with the manager's sender and arguments; nothing is
            // raised when there are no subscribers.
            if (DatabaseInstallProgress != null) DatabaseInstallProgress(sender, args);
        }

        private void OnDatabaseInstalled(object sender, FileExtractedEventArgs args)
        {
            if (DatabaseInstalled != null) DatabaseInstalled(sender, args);
        }
    }
}
