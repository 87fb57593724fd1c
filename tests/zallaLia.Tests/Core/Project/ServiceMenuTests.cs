// Job 18 (service menu) in the open project against the sync server: a profile the server no longer knows (the working menu is
// tested on the screens, Android/OtherScreenTests).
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
    /// <summary>
    /// Runs in the Mvx collection, one at a time, because it uses the shared static container.
    /// </summary>
    [Collection("Mvx")]
    public class ServiceMenuTests : IDisposable
    {
        private readonly AppHarness _app = new AppHarness();

        public void Dispose() => _app.Dispose();

        private ServiceMenuViewModel ShowServiceMenu()
        {
            // The menu is shown directly through the view dispatcher with a default request, not
            // through a navigation path.
            Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(MvxViewModelRequest.GetDefaultRequest(typeof(ServiceMenuViewModel)));
            return _app.WaitFor<ServiceMenuViewModel>();
        }

        [Fact]
        public void ForAProfileTheServerNoLongerKnowsTheMenuStaysOffAndTheUploadFails()
        {
            _app.OpenProject();
            // The token is revoked before the menu is shown, so the menu is set up with a profile
            // the server rejects.
            Mvx.Resolve<ISessionContext>().CurrentProfile.AuthenticationToken = "revoked";
            var menu = ShowServiceMenu();
            menu.UploadDebugDataCommand.Execute(null);
            // The upload finishes asynchronously, so the checks wait until an alert arrives.
            _app.WaitUntil(() => _app.Alerts.Any());

            Assert.False(menu.ServiceMenuEnabled);
            Assert.Empty(menu.AvailableFiles);
            Assert.Equal("Debug data upload failed: Unknown authentication token.", _app.Alerts.Single());
            // No debug-uploads folder on the server side shows that no upload was received.
            Assert.False(Directory.Exists(Path.Combine(_app.Folder, "server", "debug-uploads")));
        }
    }
}
