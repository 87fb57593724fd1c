using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Xunit;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Caching;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Tests.Core
{
    /// <summary>Jobs 1-4 from the app's start, against the sync server: the start, adding a profile, signing in, profile upkeep.</summary>
    [Collection("Mvx")]
    public class StartAndProfileTests : System.IDisposable
    {
        private readonly AppHarness _app = new AppHarness();

        public void Dispose() => _app.Dispose();

        [Fact]
        public void StartSetsUpTheSystemDatabaseThenShowsTheProfileList()
        {
            var upgrade = Assert.IsType<DatabaseUpgradeViewModel>(_app.Start());
            upgrade.OnViewLoaded();
            var list = _app.WaitFor<UserProfileListViewModel>();

            Assert.Empty(list.Profiles);
            Assert.Equal(App.Version, list.Version);
            Assert.NotNull(Mvx.Resolve<ISessionContext>().DeviceToken);
            Assert.Equal(new[] { typeof(DatabaseUpgradeViewModel), typeof(UserProfileListViewModel) }, _app.Shown.Select(vm => vm.GetType()));
        }

        [Fact]
        public void StartImportsALegacyDatabaseItsProfilesAndSettings()
        {
            // The single database of older versions: profiles and settings beside the project tables.
            Directory.CreateDirectory(MvxFileStore.BasePath);
            using (var legacy = new SQLite.SQLiteConnection(Path.Combine(MvxFileStore.BasePath, DatabaseConstants.OldDatabaseName)))
            {
                legacy.Execute("CREATE TABLE ConfigurationVariable (ID integer primary key autoincrement not null, Key varchar(140), Value varchar(140))");
                legacy.Execute("CREATE TABLE UserProfile (ID integer primary key autoincrement not null, FirstName varchar(140), LastName varchar(140), EmailAddress varchar(140), "
                    + "ServerName varchar(140), Pin varchar(140), AuthenticationToken varchar(140), UserID integer)");
                legacy.Execute("INSERT INTO ConfigurationVariable (Key, Value) VALUES ('DeviceToken', 'legacy-device')");
                legacy.Execute("INSERT INTO UserProfile (FirstName, LastName, EmailAddress, ServerName, Pin, UserID) VALUES ('Ann', 'Lee', 'ann@example.org', '127.0.0.1', '2468', 40)");
            }

            var profile = Assert.Single(_app.StartToProfileList().Profiles);

            Assert.Equal("Ann Lee", profile.FullName);
            Assert.Equal("legacy-device", Mvx.Resolve<ISessionContext>().DeviceToken);
            Assert.True(File.Exists(Path.Combine(MvxFileStore.BasePath, profile.Profile.GetDatabaseKey)));
            Assert.False(File.Exists(Path.Combine(MvxFileStore.BasePath, DatabaseConstants.OldDatabaseName)));
            Assert.True(File.Exists(Path.Combine(MvxFileStore.BasePath, DatabaseConstants.OldDatabaseRenamedName)));
        }

        [Fact]
        public void AddingAProfileChecksThePinTheConnectionAndThePassword()
        {
            var list = _app.StartToProfileList();
            list.AddCommand.Execute(null);
            var add = _app.WaitFor<AddUserProfileViewModel>();
            add.EmailAddress = AppHarness.Email;
            add.Password = "not-the-password";
            add.Server = _app.Server;
            void Add(string pin, string confirmPin)
            {
                add.Pin = pin;
                add.ConfirmPin = confirmPin;
                add.AddCommand.Execute(null);
                _app.WaitUntil(() => !add.BusyWithAsync);
            }

            Add(null, null);
            Add("123", "123");
            Add("1234", "1243");
            _app.NetworkUp = false;
            Add("1234", "1234");
            _app.NetworkUp = true;
            list.Online = false;
            Add("1234", "1234");
            list.Online = true;
            Add("1234", "1234");

            Assert.Equal(new[]
            {
                "You must enter a PIN number.", "Pin number must be at least 4 digits long", "The PIN numbers do not match.",
                "You are not connected to the internet. Please connect to a network and try again.", "You are currently working offline. Please go online to continue.",
                "The e-mail address or password is not correct. For an account, contact support@vendor.example."
            }, _app.Alerts);
            Assert.Empty(Mvx.Resolve<IRepository<UserProfile>>().All);
            Assert.Empty(_app.Closed);
        }

        [Fact]
        public void DeletingAProfileIsRefusedWhileRecordsWaitToUploadThenRemovesItsDatabases()
        {
            var home = _app.OpenProject();
            var database = Mvx.Resolve<IDataContext>().UserDatabaseConnection.DatabasePath;
            var recordID = Mvx.Resolve<IRepository<zallaLia.Mobile.Core.Data.Records.Record>>().All.First().ID;
            Mvx.Resolve<IRecordRepository>().UpdateRecordRequiresSync(recordID);
            home.SelectMenuItemCommand.Execute(new MenuSelectorViewModel { ProjectSideBarSections = ProjectSideBarSections.SwitchUser });
            _app.WaitFor<UserProfileListViewModel>().DeleteCommand.Execute(null);
            var upkeep = _app.WaitFor<UserProfileDeleteViewModel>();

            _app.Answer();
            _app.Answer();
            upkeep.ManageProfileCommand.Execute(upkeep.Profiles[0]);
            Assert.Equal("Project Harbour View Apartments has outstanding changes, commit or undo any changes before delete", Assert.Single(_app.Alerts));
            Assert.Single(upkeep.Profiles);

            // Undone: the record cache, built again from the unchanged records, has nothing to upload.
            Mvx.Resolve<IRecordCache>().RebuildCache();
            _app.Answer();
            _app.Answer();
            upkeep.ManageProfileCommand.Execute(upkeep.Profiles[0]);
            Assert.Empty(upkeep.Profiles);
            Assert.False(File.Exists(database));
            Assert.Single(_app.Alerts);
        }
    }
}
