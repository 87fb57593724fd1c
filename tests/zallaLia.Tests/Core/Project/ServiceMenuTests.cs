// Job 18 (service menu) in the open project against the sync server: the debug state, the debug data upload, refresh parent.
using System;
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Xunit;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Tests.Core.Project
{
    [Collection("Mvx")]
    public class ServiceMenuTests : IDisposable
    {
        private readonly AppHarness _app = new AppHarness();

        public void Dispose() => _app.Dispose();

        private ServiceMenuViewModel ShowServiceMenu()
        {
            Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(MvxViewModelRequest.GetDefaultRequest(typeof(ServiceMenuViewModel)));
            return _app.WaitFor<ServiceMenuViewModel>();
        }

        [Fact]
        public void TheServiceMenuShowsTheServersPatchesAndUploadsTheDatabase()
        {
            _app.OpenProject();
            var patches = Directory.CreateDirectory(Path.Combine(_app.Folder, "server", "patches"));
            File.WriteAllText(Path.Combine(patches.FullName, "fix-1.sql"), "UPDATE Plan SET Name = Name;");
            var menu = ShowServiceMenu();
            _app.WaitUntil(() => menu.AvailableFiles.Any());

            Assert.True(menu.ServiceMenuEnabled);
            var patch = menu.AvailableFiles.Single();
            Assert.Equal(("fix-1.sql", 28), (patch.Filename, patch.FileSize));

            menu.UploadDebugDataCommand.Execute(null);
            _app.WaitUntil(() => _app.Alerts.Any());
            Assert.Equal("Debug data uploaded.", _app.Alerts.Single());
            var upload = Assert.Single(Directory.GetFiles(Path.Combine(_app.Folder, "server", "debug-uploads")));
            Assert.EndsWith("-user12-" + Path.GetFileName(Mvx.Resolve<IDataContext>().UserDatabaseConnection.DatabasePath), upload);

            var refreshes = 0;
            using (Mvx.Resolve<IMvxMessenger>().Subscribe<ServiceMenuMessage>(message => refreshes += message.RefreshParent ? 1 : 0))
                menu.RefreshParent();
            Assert.Equal(1, refreshes);
        }

        [Fact]
        public void ForAProfileTheServerNoLongerKnowsTheMenuStaysOffAndTheUploadFails()
        {
            _app.OpenProject();
            Mvx.Resolve<ISessionContext>().CurrentProfile.AuthenticationToken = "revoked";
            var menu = ShowServiceMenu();
            menu.UploadDebugDataCommand.Execute(null);
            _app.WaitUntil(() => _app.Alerts.Any());

            Assert.False(menu.ServiceMenuEnabled);
            Assert.Empty(menu.AvailableFiles);
            Assert.Equal("Debug data upload failed: Unknown authentication token.", _app.Alerts.Single());
            Assert.False(Directory.Exists(Path.Combine(_app.Folder, "server", "debug-uploads")));
        }
    }
}
