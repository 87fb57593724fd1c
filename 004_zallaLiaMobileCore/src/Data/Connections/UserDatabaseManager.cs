/*
 * Keeps one open SQLite connection, pointed at either a user profile database or a project
 * database whose name comes from the user key and a project id, and manages those database files
 * on disk. The switch methods reuse the open connection when it already targets the right existing
 * file. Otherwise they close it, open a new one through the factory and raise
 * DatabaseConnectionOpened. Every path is resolved by the factory with UseSideLoadFolder, then
 * checked, listed or deleted through the file store. Zip extraction installs project databases,
 * and the extractor's progress and completion events are passed on through this class's own
 * events. The project cleanup methods read stored file keys from the current connection and delete
 * the matching files.
 */
using System;
using System.IO;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.CrossCore;
using System.Linq;
using System.Text.RegularExpressions;
using Gravity.DomainEvents;
using zallaLia.Mobile.Core.Data.Repositories;
using zallaLia.Mobile.Core.Database;
using zallaLia.Mobile.Core.Data.Migration.Connection;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.DomainEvents.Database;
using zallaLia.Mobile.Core.Utilities;
using zallaLia.Mobile.Core.ViewModels.Forms;
using zallaLia.Mobile.Migration.Services;
using zallaLia.Mobile.Migration.Database.Connections;

namespace zallaLia.Mobile.Core.Data.Connections
{
    internal class UserDatabaseManager : DatabaseManagerBase, IUserDatabaseManager, IUserDatabaseMigrate, INotifyMigrationStatus, IDisposable
    {
        public event MigrationComplete MigrationCompleted;
        public event MigrationError MigrationError;
        public event EventHandler<ExtractProgressEventArgs> DatabaseInstallProgress;
        public event EventHandler<FileExtractedEventArgs> DatabaseInstalled;

        private readonly IDomeSqliteConnectionFactory _factory;
        private readonly IMigrateDatabase _databaseMigrationManager;
        private readonly IEventDispatcher _eventDispatcher;
        private readonly IMvxFileStore _filestore;
        private readonly IZipUtility _zipUtility;
        private readonly IBinaryCacheRepository _binaryCacheRepository;
        /// <summary>
        /// Shared by Connection, TableExists, UpdateInternalSqliteProjectID and the project file
        /// cleanup queries; it is null until a switch method runs and again after
        /// CloseUserDatabaseConnection.
        /// </summary>
        private IDomeSqliteConnection _connection;

        public UserDatabaseManager(IDomeSqliteConnectionFactory factory, IMigrateDatabase databaseMigrationManager, IEventDispatcher eventDispatcher, IMvxFileStore filestore, IZipUtility zipUtility, IBinaryCacheRepository binaryCacheRepository)
        {
           _factory = factory;
            _databaseMigrationManager = databaseMigrationManager;
            _eventDispatcher = eventDispatcher;
            _filestore = filestore;
            _zipUtility = zipUtility;
            _binaryCacheRepository = binaryCacheRepository;

            _zipUtility.ExtractProgress += OnDatabaseInstallProgress;
            _zipUtility.FileExtracted += OnDatabaseInstalled;
        }

        /// <summary>
        /// Passed to every factory call, so it decides which folder all database paths resolve
        /// into; set it before switching, checking or deleting databases.
        /// </summary>
        public bool UseSideLoadFolder { get; set; }

        public IDomeSqliteConnection Connection
        {
            get { return _connection; }
        }

        public string DatabaseName
        {
            get
            {
                // Only the file name part of the open path is returned, and an empty string when
                // there is no connection or its path is null.
                var databaseName = "";
                if (_connection?.DatabasePath != null)
                    databaseName = Path.GetFileName(_connection.DatabasePath);
                return databaseName;
            }
        }

        /// <summary>
        /// The open connection is reused only when its file still exists and its file name equals
        /// databaseKey exactly. Otherwise the old connection is closed before the new one is
        /// created, so this manager never holds two, and the new one is announced as a user
        /// database.
        /// </summary>
        public void SwitchToUserProfileDatabase(string databaseKey)
        {
            if (_connection != null && _filestore.Exists(_connection.DatabasePath) && DatabaseName == databaseKey)
                return;

            if (_connection != null)
                _connection.Close();

            _connection = _factory.Create(databaseKey, UseSideLoadFolder);
            _eventDispatcher.Raise(new DatabaseConnectionOpened { DatabaseType = DatabaseType.User, DatabaseKey = databaseKey });
        }

        /// <summary>
        /// Uses the project database when its file exists, e.g. key "abc" with project 7 switches
        /// to "project7-profileabc", and falls back to the user database otherwise; the raised
        /// event reports which of the two was chosen.
        /// </summary>
        public void SwitchToDatabaseContainingProjectData(string userDatabaseKey, int projectID)
        {
            var databaseKey = userDatabaseKey;
            var databaseType = DatabaseType.User;
            if (ProjectDatabaseExists(userDatabaseKey, projectID))
            {
                databaseKey = GetProjectDatabaseKey(userDatabaseKey, projectID);
                databaseType = DatabaseType.Project;
            }

            if (_connection != null && _filestore.Exists(_connection.DatabasePath) && DatabaseName == databaseKey)
                return;

            if (_connection != null)
                _connection.Close();

            _connection = _factory.Create(databaseKey, UseSideLoadFolder);
            _eventDispatcher.Raise(new DatabaseConnectionOpened { DatabaseType = databaseType, DatabaseKey = databaseKey });
        }

        /// <summary>
        /// Checks the file on disk rather than the open connection, so the answer does not depend
        /// on which database is currently open.
        /// </summary>
        public bool ProjectDatabaseExists(string userDatabaseKey, int projectID)
        {
            var projectDatabaseKey = GetProjectDatabaseKey(userDatabaseKey, projectID);
            var fileName = _factory.GetFullDatabasePath(projectDatabaseKey, UseSideLoadFolder);
            return _filestore.Exists(fileName);
        }

        /// <summary>
        /// Clearing the field makes Connection return null and forces the next switch call to open
        /// a fresh connection.
        /// </summary>
        public void CloseUserDatabaseConnection()
        {
            if (_connection != null)
            {
                _connection.Close();
                _connection = null;
            }
        }

        /// <summary>
        /// Whatever connection is open, user or project, is closed first so the file is not held
        /// open when it is deleted.
        /// </summary>
        public void DeleteUserDatabase(string userDatabaseKey)
        {
            CloseUserDatabaseConnection();
            var databasePath = _factory.GetFullDatabasePath(userDatabaseKey, UseSideLoadFolder);
            _filestore.DeleteFile(databasePath);
        }

        public void DeleteProjectDatabase(string userDatabaseKey, int projectID)
        {
            if (!ProjectDatabaseExists(userDatabaseKey, projectID))
            {
                return;
            }

            var projectDatabaseKey = GetProjectDatabaseKey(userDatabaseKey, projectID);
            var fileName = _factory.GetFullDatabasePath(projectDatabaseKey, UseSideLoadFolder);
            _filestore.DeleteFile(fileName);
        }

        //attempts to delete all .sqlite3 databases for projects, any associated with the given profile
        public void DeleteAllProjectDatabasesForUser(string userDatabaseKey)
        {
            // The pattern finds the project id; the whole file name is then compared with the name
            // built for this key, so for project 7 and key "abc" only "project7-profileabc" matches.
            var projectFileRegEx = new Regex("project(\\d+)-profile");
            // The path the factory returns for an empty key is used as the folder to list.
            var databaseDirectoryPath = _factory.GetFullDatabasePath("", UseSideLoadFolder);
            var filesInDatabaseDirectory = _filestore.GetFilesIn(databaseDirectoryPath);

            var projectFilesForUser = filesInDatabaseDirectory.Where(file => IsProjectFileForUser(file, projectFileRegEx, userDatabaseKey));
            foreach (var file in projectFilesForUser)
            {
                // The open connection, if any, is closed before its file is deleted.
                if (_connection?.DatabasePath == file)
                    CloseUserDatabaseConnection();
                _filestore.DeleteFile(file);
            }
        }

        /// <summary>
        /// Returns a separate connection that this manager neither stores nor closes, so the caller
        /// owns it. A projectID of zero or less skips the project lookup and uses the user
        /// database. An empty DatabasePath from the factory counts as failure, and pending
        /// migrations run before the connection is returned.
        /// </summary>
        public IDomeSqliteConnection GetUserDatabaseConnectionForKey(string userDatabaseKey, int projectID)
        {
            var databaseKey = userDatabaseKey;
            if (projectID > 0 && ProjectDatabaseExists(userDatabaseKey, projectID))
            {
                databaseKey = GetProjectDatabaseKey(userDatabaseKey, projectID);
            }

            var connection = _factory.Create(databaseKey, UseSideLoadFolder);
            if (connection.DatabasePath == "")
                throw new Exception(string.Format("Failed to create connection for database key \"{0}\".", databaseKey));

            _databaseMigrationManager.PerformOutstandingMigrationsOnDatabase(new MigrationConnection(connection));
            return connection;
        }

        /// <summary>
        /// ProjectDatabaseExists, the switch methods and IsProjectFileForUser all rely on this
        /// exact format; if it changes, files named in the old format are no longer found.
        /// </summary>
        public string GetProjectDatabaseKey(string userDatabaseKey, int projectID)
        {
            return string.Format("project{0}-profile{1}", projectID, userDatabaseKey);
        }

        /// <summary>
        /// Migrates the current connection. MigrationCompleted fires only after success. On
        /// failure, if MigrationError has a handler, only the exception message is passed to it and
        /// nothing is rethrown; otherwise the exception propagates with its stack intact.
        /// </summary>
        public void MigrateUserDatabaseIfRequired()
        {
            try
            {
                _databaseMigrationManager.PerformOutstandingMigrationsOnDatabase(new MigrationConnection(_connection));
                MigrationCompleted?.Invoke();
            }
            catch (Exception e)
            {
                if (MigrationError != null)
                {
                    MigrationError(new MigrationReport { Error = e.Message });
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Extracts the zip to the project database path, and progress and completion reach
        /// subscribers through the handlers attached in the constructor. On any failure the zip
        /// file itself is deleted and the error is wrapped.
        /// </summary>
        public void InstallProjectDatabaseFromZip(string userDatabaseKey, int projectID, string projectZipPath)
        {
            try
            {
                var projectDatabaseKey = GetProjectDatabaseKey(userDatabaseKey, projectID);
                var targetPath = _factory.GetFullDatabasePath(projectDatabaseKey, UseSideLoadFolder);
                _zipUtility.ExtractFileFromZip(projectZipPath, targetPath);
            }
            catch (Exception ex)
            {
                _filestore.DeleteFile(projectZipPath);
                throw new Exception("Unable to install project.", ex);
            }
        }

        /// <summary>
        /// Works on the current connection. In each listed table that exists, rows move from the
        /// old internal project id to the new one, e.g. old 3 and new 12 turn Record rows with
        /// ProjectID 3 into 12, and missing tables are skipped. Then every Project row whose
        /// ProjectID differs from projectID is removed, and the remaining row's ID is changed from
        /// old to new. The Project table is not checked for existence, so any error there ends up
        /// in the wrapped exception.
        /// </summary>
        public void UpdateInternalSqliteProjectID(int projectID, int oldInternalSqliteProjectID, int newInternalSqliteProjectID)
        {
            try
            {
                var tables = new[]
                {
					"CalendarView", //project properties
					"MobileDashboard", //project properties
					"OptionGroup", //project properties
					"Plan", //project content
					"ProjectUser", //project properties
					"Record", //project content
					"RecordDefinition", //project properties
					"Role", //project properties
					"Workflow" //project properties
				};

                foreach (var name in tables)
                {
                    if (TableExists(name))
                    {
                        // Table names come only from the fixed array above, and both id values are
                        // bound as parameters.
                        var sql = "UPDATE " + name + " SET ProjectID = ? WHERE ProjectID = ?";
                        Connection.Execute(sql, newInternalSqliteProjectID, oldInternalSqliteProjectID);
                    }
                }

                //Remove outdated Project rows
                var updateProjectSql = "DELETE FROM Project WHERE ProjectID <> ?";
                Connection.Execute(updateProjectSql, projectID);
                //Update our one Project row to point to our new sqlite id
                var updateProjectIdSql = "UPDATE Project SET ID = ? WHERE ID = ?";
                Connection.Execute(updateProjectIdSql, newInternalSqliteProjectID, oldInternalSqliteProjectID);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to update sqlite projectID in tables.", ex);
            }
        }

        /// <summary>
        /// Looks the name up in sqlite_master on the current connection; virtual so that a subclass
        /// can override it.
        /// </summary>
        public virtual bool TableExists(string tableName)
        {
            var tableCount = Connection.ExecuteScalar<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = ?;", tableName);
            return tableCount > 0;
        }

        /// <summary>
        /// False when the ProjectUser table does not exist or has no rows for that internal id.
        /// </summary>
        public bool ProjectHasBeenSyncedInDatabase(int internalSqliteProjectID)
        {
            var projectUsers = 0;
            if (TableExists("ProjectUser"))
                projectUsers = Connection.ExecuteScalar<int>("SELECT COUNT(*) FROM ProjectUser Where ProjectId = ?", internalSqliteProjectID);
            return projectUsers > 0;
        }

        /// <summary>
        /// Each helper reads stored keys from the current connection, so the project's rows must
        /// still be present and the connection must point at the database that holds them.
        /// </summary>
        public void DeleteProjectFiles(int projectID)
        {
            DeletePlanFilesForProject(projectID);
            DeleteRecordFilesForProject(projectID);
            DeleteRecordFilesSignatureForProject(projectID);
        }

        /// <summary>
        /// Passes on the zip utility's event with its original sender, and does nothing when no one
        /// has subscribed.
        /// </summary>
        public void OnDatabaseInstallProgress(object sender, ExtractProgressEventArgs args)
        {
            if (DatabaseInstallProgress != null)
                DatabaseInstallProgress(sender, args);
        }

        public void OnDatabaseInstalled(object sender, FileExtractedEventArgs args)
        {
            if (DatabaseInstalled != null)
                DatabaseInstalled(sender, args);
        }

        public void ClearProjectBinaryCache()
        {
            _binaryCacheRepository.ClearBinaryCache();
        }

        /// <summary>
        /// Closes the connection before disposing it, and does nothing when no connection was ever
        /// opened.
        /// </summary>
        public void Dispose()
        {
            if (_connection != null)
            {
                _connection.Close();
                _connection.Dispose();
            }
        }

        /// <summary>
        /// Deletes record files for a specified project.  Must ONLY be called when a project is being deleted, 
        /// otherwise we'll be breaking everyones "pre-fetch" state.
        /// </summary>
        /// <param name="projectID"></param>
        private void DeleteRecordFilesForProject(int projectID)
        {
            //read any records with these files downloaded locally and cache them in memory
            var filesToDeleteFromFileSystem = Connection.Query<RecordFileViewModel>(string.Format(@"
                SELECT
                    RecordFile.*,
                    CASE WHEN RecordFile.ThumbnailUrl IS NOT NULL THEN '{0}' || RecordFile.StorageKey ELSE NULL END AS ThumbnailKey,
                    CASE WHEN RecordFile.LargeThumbnailUrl IS NOT NULL THEN '{1}' || RecordFile.StorageKey ELSE NULL END AS LargeThumbnailKey
                FROM RecordFile
                JOIN Record ON Record.ID = RecordFile.RecordID
                WHERE RecordFile.IsDownloaded AND Record.ProjectID = ?",
                RecordFile.ThumbnailUrlPrefix, RecordFile.LargeThumbnailUrlPrefix), projectID);

            //Delete the markup files for these records.
            var recordFileIDs = filesToDeleteFromFileSystem.Select(x => x.ID).ToList();
            // Markup files are found through the IDs of the downloaded record files just read; the
            // int IDs are joined straight into the IN list, e.g. IDs 5 and 8 give IN (5, 8).
            var markupFiles = Connection.Query<MarkupFile>(string.Format("SELECT * FROM MarkupFile WHERE RecordFileID in ({0}) ", string.Join(", ", recordFileIDs)));
            foreach (var markupFile in markupFiles)
            {
                DeleteFile(markupFile.StorageKey);
            }

            //Delete the record files
            foreach (var file in filesToDeleteFromFileSystem)
            {
                // Each record file's own key is deleted, and a thumbnail key only when the query
                // built one, which happens only when the matching URL is not null, as the prefix
                // followed by StorageKey.
                DeleteFile(file.StorageKey);
                if (file.LargeThumbnailKey != null)
                {
                    DeleteFile(file.LargeThumbnailKey);
                }
                if (file.ThumbnailKey != null)
                {
                    DeleteFile(file.ThumbnailKey);
                }
            }
        }

        /// <summary>
        /// Deletes plan files for a specified project.  Must ONLY be called when a project is being deleted, 
        /// otherwise we'll be breaking everyones "pre-fetch" state.
        /// </summary>
        /// <param name="projectID"></param>
        private void DeletePlanFilesForProject(int projectID)
        {
            //read any records with these files downloaded locally and cache them in memory
            var filesToDeleteFromFileSystem = Connection.Query<Plan>(@"SELECT * FROM Plan WHERE ProjectID = ?", projectID);

            // Covers every plan row of the project, downloaded or not; DeleteFile skips keys whose
            // file is not there.
            foreach (var file in filesToDeleteFromFileSystem)
            {
                DeleteFile(file.StorageKey);
            }
        }

        private void DeleteRecordFilesSignatureForProject(int projectID)
        {
            //read any records with these files downloaded locally and cache them in memory
            var filesToDeleteFromFileSystem = Connection.Query<RecordFieldSignature>(@"SELECT * FROM RecordFieldSignature
                                    JOIN RecordField ON RecordFieldSignature.FieldID = RecordField.ID
                                    JOIN Record ON RecordField.RecordID = Record.ID
                                    WHERE Record.ProjectID = ?", projectID);

            // Signatures are tied to the project through their field and that field's record.
            foreach (var file in filesToDeleteFromFileSystem)
            {
                DeleteFile(file.StorageKey);
            }
        }

        private bool IsProjectFileForUser(string file, Regex projectFileRegEx, string userDatabaseKey)
        {
            var fileName = Path.GetFileName(file);
            var match = projectFileRegEx.Match(fileName);
            int projectID;
            // A digit run too long for an int makes TryParse fail, so such a file is treated as
            // not matching and left in place.
            if (!match.Success || !int.TryParse(match.Groups[1].Value, out projectID))
                return false;
            var expectedPath = _factory.GetFullDatabasePath(GetProjectDatabaseKey(userDatabaseKey, projectID), UseSideLoadFolder);
            return fileName == Path.GetFileName(expectedPath);
        }

        /// <summary>
        /// Storage keys are first mapped to a native path, and a file that does not exist is
        /// skipped instead of causing an error.
        /// </summary>
        private void DeleteFile(string fileName)
        {
            var path = _filestore.NativePath(fileName);
            if (_filestore.Exists(path))
                _filestore.DeleteFile(path);
        }
    }
}
