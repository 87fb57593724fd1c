/*
 * Covers two profile jobs from a fresh start. A database in the older single-file layout is
 * written with raw SQLite, and reaching the profile list must import its profile and device token
 * and rename the old file. In an open project, one record is marked as needing sync, and then
 * deleting the profile is refused with an alert while the profile and its database remain.
 */
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Xunit;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Tests.Core
{
    /// <summary>Jobs 1-4 from the app's start, against the sync server: a legacy database imported at the start, a profile kept while records wait.</summary>
    [Collection("Mvx")]
    public class StartAndProfileTests : System.IDisposable
    {
        /// <summary>
        /// A new harness for each test, released by Dispose.
        /// </summary>
        private readonly AppHarness _app = new AppHarness();

        public void Dispose() => _app.Dispose();

        [Fact]
        public void StartImportsALegacyDatabaseItsProfilesAndSettings()
        {
            // The single database of older versions: profiles and settings beside the project tables.
            Directory.CreateDirectory(MvxFileStore.BasePath);
            // The old database is written directly under the file store's base path, where the
            // start looks for it.
            using (var legacy = new SQLite.SQLiteConnection(Path.Combine(MvxFileStore.BasePath, DatabaseConstants.OldDatabaseName)))
            {
                // Only the two legacy tables the import reads are created, holding one setting and
                // one profile whose token is left null.
                legacy.Execute("CREATE TABLE ConfigurationVariable (ID integer primary key autoincrement not null, Key varchar(140), Value varchar(140))");
                legacy.Execute("CREATE TABLE UserProfile (ID integer primary key autoincrement not null, FirstName varchar(140), LastName varchar(140), EmailAddress varchar(140), "
                    + "ServerName varchar(140), Pin varchar(140), AuthenticationToken varchar(140), UserID integer)");
                legacy.Execute("INSERT INTO ConfigurationVariable (Key, Value) VALUES ('DeviceToken', 'legacy-device')");
                legacy.Execute("INSERT INTO UserProfile (FirstName, LastName, EmailAddress, ServerName, Pin, UserID) VALUES ('Ann', 'Lee', 'ann@example.org', '127.0.0.1', '2468', 40)");
            }

            // Starting the app as far as the profile list is what carries out the import.
            var profile = Assert.Single(_app.StartToProfileList().Profiles);

            Assert.Equal("Ann Lee", profile.FullName);
            Assert.Equal("legacy-device", Mvx.Resolve<ISessionContext>().DeviceToken);
            // After the import, the profile has its own database file, named by its
            // GetDatabaseKey.
            Assert.True(File.Exists(Path.Combine(MvxFileStore.BasePath, profile.Profile.GetDatabaseKey)));
            Assert.False(File.Exists(Path.Combine(MvxFileStore.BasePath, DatabaseConstants.OldDatabaseName)));
            // The old file is not deleted but left under its renamed name.
            Assert.True(File.Exists(Path.Combine(MvxFileStore.BasePath, DatabaseConstants.OldDatabaseRenamedName)));
        }

        [Fact]
        public void DeletingAProfileIsRefusedWhileRecordsWaitToUpload()
        {
            var home = _app.OpenProject();
            // The path is taken now so the database can be checked for after the attempted delete.
            var database = Mvx.Resolve<IDataContext>().UserDatabaseConnection.DatabasePath;
            var recordID = Mvx.Resolve<IRepository<zallaLia.Mobile.Core.Data.Records.Record>>().All.First().ID;
            // Marks the first record as waiting to upload, which is the condition that blocks the
            // delete.
            Mvx.Resolve<IRecordRepository>().UpdateRecordRequiresSync(recordID);
            home.SelectMenuItemCommand.Execute(new MenuSelectorViewModel { ProjectSideBarSections = ProjectSideBarSections.SwitchUser });
            _app.WaitFor<UserProfileListViewModel>().DeleteCommand.Execute(null);
            var upkeep = _app.WaitFor<UserProfileDeleteViewModel>();

            _app.Answer();
            _app.Answer();
            upkeep.ManageProfileCommand.Execute(upkeep.Profiles[0]);
            // The refusal alert names the project that holds the outstanding changes.
            Assert.Equal("Project Harbour View Apartments has outstanding changes, commit or undo any changes before delete", Assert.Single(_app.Alerts));
            Assert.Single(upkeep.Profiles);
            // Neither the profile nor its database file is removed.
            Assert.True(File.Exists(database));
        }
    }
}
