// Job 14 from the project home against the sync server: the error paths of the project resync (ProjectResyncViewModel,
// ProjectResynchroniser) and of the download of attachments on demand (AttachmentSynchroniserViewModel).
using System;
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using Xunit;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.UI;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Tests.Core.Project
{
    /// <summary>
    /// In the Mvx collection, so these tests never run alongside other tests that set up the static
    /// Mvx container and the file store's root.
    /// </summary>
    [Collection("Mvx")]
    public class ResyncAndAttachmentTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own harness, and
        /// Dispose releases it when that test ends.
        /// </summary>
        private readonly AppHarness _app = new AppHarness();

        public void Dispose() => _app.Dispose();

        /// <summary>
        /// Reaches the resync screen from the project home's sidebar, then waits until the harness
        /// has shown its view model.
        /// </summary>
        private ProjectResyncViewModel OpenResync(ProjectViewModel home)
        {
            home.SelectMenuItemCommand.Execute(new MenuSelectorViewModel { ProjectSideBarSections = ProjectSideBarSections.ProjectResync });
            return _app.WaitFor<ProjectResyncViewModel>();
        }

        [Fact]
        public void AResyncNeedsTheNetworkAndReportsAFailedSync()
        {
            var resync = OpenResync(_app.OpenProject());
            _app.NetworkUp = false;
            resync.ResyncCommand.Execute(null);
            // The alert is read straight after Execute, without waiting, so the refusal comes
            // before any background work starts.
            Assert.Equal("A project resync needs an internet connection and the app to be online.", _app.Alerts.Last());

            // The server no longer knows the profile's token.
            _app.NetworkUp = true;
            // A token the server does not recognise makes the resync fail on the server instead of
            // at the connection check.
            Mvx.Resolve<ISessionContext>().CurrentProfile.AuthenticationToken = "revoked";
            _app.Answer();
            resync.ResyncCommand.Execute(null);
            // The resync runs in the background, and Alerts.Last() would still be the earlier
            // network alert if it were read before IsProcessing clears.
            _app.WaitUntil(() => !resync.IsProcessing);
            Assert.StartsWith("The project could not be resynchronised", _app.Alerts.Last());
            Assert.Single(_app.Shown.OfType<CacheConstructionViewModel>());
        }

        [Fact]
        public void ARecordsAttachmentMissingOnTheServerIsReportedAndStaysToDownload()
        {
            var home = _app.OpenProject();
            // Removing record 4's photo from the server's files makes just that one download fail.
            File.Delete(Path.Combine(_app.Folder, "server", "files", "photo-defect-4.png"));
            var list = home.RecordListViewModel.DataSource;
            // The list's data source gives rows only by position, so every position is walked to
            // find the row for record 4.
            Enumerable.Range(0, list.GetCount()).Select(list.GetModelAtPosition).Single(row => row.ObjectID == 4).AttachmentTappedCommand.Execute(null);
            var attachments = _app.WaitFor<AttachmentSynchroniserViewModel>();

            attachments.StartSyncCommand.Execute(null);
            // Both conditions are awaited, so the alert is read only after the download has
            // finished and reported.
            _app.WaitUntil(() => !attachments.IsProcessing && _app.Alerts.Any());

            Assert.Equal("1 files could not be downloaded.", _app.Alerts.Single());
            // The failed record is still listed as waiting to sync.
            Assert.Equal(4, Assert.Single(attachments.RecordsToSync).ID);
        }
    }
}
