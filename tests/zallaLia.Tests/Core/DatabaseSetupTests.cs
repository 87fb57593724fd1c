using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Gravity.DomainEvents;
using Xunit;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Connections;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Migration.Connection;
using zallaLia.Mobile.Core.Data.Migration.Migrations;
using zallaLia.Mobile.Core.Database;
using zallaLia.Mobile.Core.DomainEvents;
using zallaLia.Mobile.Core.DomainEvents.Database;
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Tests.Core
{
    /// <summary>
    /// The configuration database and a user database set up through DataContext and the
    /// database managers as App.Initialize registers them, in a data folder of their own.
    /// </summary>
    [Collection("Mvx")]
    public class DatabaseSetupTests : IDisposable
    {
        /// <summary>
        /// The constructor registers this instance as the singleton for its type, which is the type
        /// OpenedRecorder's constructor takes, so tests can assert on which databases were opened.
        /// </summary>
        private readonly List<DatabaseConnectionOpened> _opened = new List<DatabaseConnectionOpened>();
        private readonly AppHarness _app;
        private readonly DataContext _dataContext;
        private readonly string _dataFolder;

        public DatabaseSetupTests()
        {
            // The opened databases are watched through the platform's domain event handlers.
            _app = new AppHarness(() =>
            {
                Mvx.RegisterSingleton(_opened);
                // OpenedRecording registers just one handler type, OpenedRecorder, for just one
                // event, DatabaseConnectionOpened.
                Mvx.RegisterSingleton<IRegisterPlatformDomainEventHandlers>(new OpenedRecording());
            });
            // This is read after the harness is built, so it is the base path in force during the
            // test, and both tests build expected file paths from it.
            _dataFolder = MvxFileStore.BasePath;
            // The cast throws InvalidCastException if some other IDataContext implementation is
            // registered.
            _dataContext = (DataContext)Mvx.Resolve<IDataContext>();
        }

        public void Dispose() => _app.Dispose();

        [Fact]
        public void SystemMigrationCreatesAndSetsUpTheConfigurationDatabase()
        {
            // The manager opens (and so creates) the file when it is built; the system migration sets it up.
            var path = Path.Combine(_dataFolder, DatabaseConstants.ConfigurationDatabaseName);
            // The connection is read before any migration: the file already exists, but
            // sqlite_master has zero rows, so nothing has been created in it yet.
            var connection = _dataContext.ConfigurationDatabaseConnection;
            Assert.True(File.Exists(path));
            Assert.Equal(0, connection.ExecuteScalar<int>("SELECT COUNT(*) FROM sqlite_master"));

            Mvx.Resolve<ISystemMigrator>().RunSystemMigrations();

            Assert.Equal(path, connection.DatabasePath);
            // NOT LIKE 'sqlite_%' drops SQLite's internal tables, such as sqlite_sequence, and
            // ORDER BY name fixes the order in which the array is compared.
            Assert.Equal(new[] { "ConfigurationVariable", "UserProfile" },
                connection.Query<NameRow>("SELECT name AS Name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name").Select(row => row.Name));
            Assert.Equal(1, connection.ExecuteScalar<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'index' AND name = 'ConfigurationVariable_Key'"));
            // In the opened event, the configuration database is keyed by its file name.
            Assert.Contains(_opened, e => e.DatabaseType == DatabaseType.Configuration && e.DatabaseKey == DatabaseConstants.ConfigurationDatabaseName);

            // The repositories DataContext.Init registered write to it, and a second run leaves it as it is.
            Mvx.Resolve<IRepository<ConfigurationVariable>>().Save(new ConfigurationVariable { Key = "DeviceToken", Value = "abc" });
            // Had this second run rebuilt the table, the row saved above would be gone and the Get
            // below would not return it.
            Mvx.Resolve<ISystemMigrator>().RunSystemMigrations();
            Assert.Equal("abc", Mvx.Resolve<IRepository<ConfigurationVariable>>().Get("Key", "DeviceToken").Value);
        }

        [Fact]
        public void UserDatabaseGetsEveryMigrationOfTheChainInOrder()
        {
            // The system migration has to run first, since the UserProfile table it creates holds
            // the profile saved next.
            Mvx.Resolve<ISystemMigrator>().RunSystemMigrations();
            var profiles = Mvx.Resolve<IRepository<UserProfile>>();
            var profile = new UserProfile { FirstName = "Ann", LastName = "Lee", EmailAddress = "ann@example.org", ServerName = "127.0.0.1", Pin = "1234" };
            profiles.Save(profile);
            // A nonzero ID shows that Save wrote the row and set the generated key back on the
            // object.
            Assert.NotEqual(0, profile.ID);

            // The data context is pointed at this profile's database before the manager migrates
            // it.
            _dataContext.SetActiveUserDatabaseConnection(profile);
            var manager = Mvx.Resolve<IUserDatabaseManager>();
            manager.MigrateUserDatabaseIfRequired();

            var path = Path.Combine(_dataFolder, profile.GetDatabaseKey);
            Assert.True(File.Exists(path));
            Assert.Equal(profile.GetDatabaseKey, manager.DatabaseName);
            Assert.Contains(_opened, e => e.DatabaseType == DatabaseType.User && e.DatabaseKey == profile.GetDatabaseKey);

            // The chain as the locator links it, from the empty hash to the last migration.
            var locator = Mvx.Resolve<IMigrationLocator>();
            var chain = new List<DatabaseMigration>();
            // Walks the chain like a linked list: it starts from the empty hash, asks each time
            // for the migration after the last one added, and stops when the locator reports none.
            for (var hash = ""; locator.AdditionalMigrationExists(hash); hash = chain.Last().Hash)
                chain.Add(locator.GetNextMigrationToApply(hash));
            Assert.Equal(38, chain.Count);
            // Matching GetAllMigrations shows that no migration is left out of the chain.
            Assert.Equal(locator.GetAllMigrations().Count(), chain.Count);
            Assert.Equal("InitialMigration", chain.First().GetType().Name);
            Assert.Equal("EE1FF006A6E00F943773A56D6BB7BB64", chain.Last().Hash);

            var applied = _dataContext.UserDatabaseConnection.Query<AppliedRow>("SELECT ID, Hash FROM AppliedMigrations ORDER BY ID");
            // The AppliedMigrations rows, read in ID order, must match the chain hash for hash, so
            // each migration ran once and in chain order.
            Assert.Equal(chain.Select(migration => migration.Hash), applied.Select(row => row.Hash));

            // What the migrations built: tables of the first and of later migrations, a column added late.
            var connection = _dataContext.UserDatabaseConnection;
            foreach (var table in new[] { "Record", "RecordField", "Workflow", "MobileDashboard", "RecordLink", "PlanUser", "PlanGroup", "ProgressScheduleView" })
                Assert.Equal(1, connection.ExecuteScalar<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = ?", table));
            Assert.Contains(connection.Query<ColumnRow>("PRAGMA table_info(OptionGroupValue)"), column => column.Name == "RedirectOptionGroupValueID");
            Assert.Contains(connection.Query<ColumnRow>("PRAGMA table_info(Workflow)"), column => column.Name == "SyncID");
            Assert.Equal(0, connection.ExecuteScalar<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'PlanTile'"));

            // Up to date: a second pass applies nothing.
            manager.MigrateUserDatabaseIfRequired();
            // Still 38 rows, so the second pass added no AppliedMigrations entry.
            Assert.Equal(38, connection.ExecuteScalar<int>("SELECT COUNT(*) FROM AppliedMigrations"));

            // Migration 24 run over a database that holds records leaves RecordRoles empty, for the record cache to fill.
            connection.Execute("INSERT INTO Record (RecordID) VALUES (1)");
            // Single throws unless exactly one migration in the chain has this type.
            var recordRoles = chain.Single(migration => migration is _24_AddUniqueMobileKeyToRecord);
            // The migration is given a connection wrapper before ApplyMigration; here that wrapper
            // sits over the already migrated user connection.
            recordRoles.SetMigrationConnection(new MigrationConnection(connection));
            recordRoles.ApplyMigration();
            Assert.Equal(0, connection.ExecuteScalar<int>("SELECT COUNT(*) FROM RecordRoles"));
        }

        private class OpenedRecording : IRegisterPlatformDomainEventHandlers
        {
            public void RegisterAllPlatformDomainEventHandlers(IEventRegistration register) => register.Register<OpenedRecorder, DatabaseConnectionOpened>();
        }

        /// <summary>
        /// Appends each DatabaseConnectionOpened it handles to the list given to its constructor,
        /// and the tests read that list back as _opened.
        /// </summary>
        private class OpenedRecorder : IDomainEventHandler<DatabaseConnectionOpened>
        {
            private readonly List<DatabaseConnectionOpened> _opened;

            public OpenedRecorder(List<DatabaseConnectionOpened> opened)
            {
                _opened = opened;
            }

            public void HandleEvent(DatabaseConnectionOpened anEvent) => _opened.Add(anEvent);
        }

        /// <summary>
        /// These row types map query columns by property name, which is why the first query aliases
        /// name AS Name.
        /// </summary>
        private class NameRow
        {
            public string Name { get; set; }
        }

        private class AppliedRow
        {
            public int ID { get; set; }
            public string Hash { get; set; }
        }

        private class ColumnRow
        {
            public string Name { get; set; }
        }
    }
}
