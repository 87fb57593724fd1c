/*
 * Routes database access between a configuration SQLite database and the active user's database,
 * and relays system migration events to its own subscribers. Types listed by the configuration
 * manager use the configuration connection and all others use the user connection. The user
 * connection is switched or closed when the active profile changes. Init registers a generic
 * SQLite repository for each concrete record type. Records can also be loaded by sync GUID when
 * their type is known only at run time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Exceptions;
using zallaLia.Mobile.Core.Data.Connections;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Repositories;
using zallaLia.Mobile.Core.Database;

namespace zallaLia.Mobile.Core.Data
{
    public class DataContext : IDataContext, ISystemMigrator, INotifyMigrationStatus
    {
        private readonly IConfigurationDatabaseManager _configurationDatabaseManager;
        private readonly IUserDatabaseManager _userDatabaseManager;
        private readonly ISystemMigrationService _systemMigrationService;
        /// <summary>
        /// 36 is the length of a Guid in its default string form: 32 hex digits plus 4 hyphens.
        /// </summary>
        public const int SyncGuidMaxLength = 36;
        private string _stringGuid;

        /// <summary>
        /// Only types in the configuration manager's ContainedTypes go to the configuration
        /// database; every other type falls back to the user database.
        /// </summary>
        public IDomeSqliteConnection GetConnectionForType(Type type)
        {
            if (_configurationDatabaseManager.ContainedTypes.Contains(type))
                return _configurationDatabaseManager.Connection;
            return _userDatabaseManager.Connection;
        }

        public IDomeSqliteConnection UserDatabaseConnection => _userDatabaseManager.Connection;
        public IDomeSqliteConnection ConfigurationDatabaseConnection => _configurationDatabaseManager.Connection;

        private List<object> _queryReturn = new List<object>();
        
        public DataContext(IConfigurationDatabaseManager configurationDatabaseManager, IUserDatabaseManager userDatabaseManager, ISystemMigrationService systemMigrationService)
        {
            _configurationDatabaseManager = configurationDatabaseManager;
            _userDatabaseManager = userDatabaseManager;
            _systemMigrationService = systemMigrationService;
            SubscribeToMigrationEvents();
        }

        private void SubscribeToMigrationEvents()
        {
            // If nothing subscribes to MigrationError, the error becomes an exception instead of
            // being lost. Completion is forwarded only when a handler is attached.
            _systemMigrationService.MigrationError += report =>
            {
                if (MigrationError != null)
                    MigrationError(report);
                else
                    throw new Exception("Migration failed!");
            };
            _systemMigrationService.MigrationCompleted += () => { if (MigrationCompleted != null) MigrationCompleted(); };
        }

        /// <summary>
        /// Scans the assembly that defines IRecord for concrete classes implementing it and maps
        /// IRepository&lt;T&gt; to SqliteRepository&lt;T&gt; for each one, so these repositories
        /// can be resolved through Mvx.
        /// </summary>
        public void Init()
        {
            var recordTypes = typeof(IRecord).GetTypeInfo().Assembly.GetTypes().Where(type => type.GetInterfaces().Contains(typeof(IRecord)));
            var interfaceType = typeof(IRepository<>);
            var repositoryType = typeof(SqliteRepository<>);
            foreach (var recordType in recordTypes)
            {
                if (!recordType.GetTypeInfo().IsAbstract)
                {
                    var repoInterfaceType = interfaceType.MakeGenericType(recordType);
                    var repoImplType = repositoryType.MakeGenericType(recordType);
                    Mvx.RegisterType(repoInterfaceType, repoImplType);
                }
            }
        }

        public event MigrationComplete MigrationCompleted;
        public event MigrationError MigrationError;
        public void RunSystemMigrations()
        {
            _systemMigrationService.PerformSystemMigration();
        }

        /// <summary>
        /// The table is named after the record type, and the mapping comes from the runtime type,
        /// so one method serves every record type. It returns the first row with a matching
        /// SyncGuid, or null when none matches.
        /// </summary>
        public IRecord GetRecordFromDatabase(Type recordType, Guid syncGuid)
        {
            _stringGuid = syncGuid.ToString();
            var connection = GetConnectionForType(recordType);
            var query = $"SELECT * FROM \"{recordType.Name}\" WHERE \"SyncGuid\" = ?;";
            var tableMapping = connection.GetMapping(recordType);

            _queryReturn = connection.Query(tableMapping, query, _stringGuid);

            return (IRecord)_queryReturn.FirstOrDefault();
        }

        public IDomeSqliteConnection GetExtraUserDatabaseConnectionForKey(string databaseKey, int projectID)
        {
            return _userDatabaseManager.GetUserDatabaseConnectionForKey(databaseKey, projectID);
        }

        /// <summary>
        /// A null profile closes the user database; otherwise the connection moves to the database
        /// named by the profile's key.
        /// </summary>
        public void SetActiveUserDatabaseConnection(UserProfile profile)
        {
            if (profile == null)
            {
                _userDatabaseManager.CloseUserDatabaseConnection();
                return;
            }
            _userDatabaseManager.SwitchToUserProfileDatabase(profile.GetDatabaseKey);
        }
    }
}
