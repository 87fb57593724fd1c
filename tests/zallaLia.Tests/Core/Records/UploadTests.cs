using System;
using System.Linq;
using Xunit;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Attachment;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Tests.Core.Records
{
    /// <summary>Job 13: pending records and their files go to the sync server, then come back by an incremental sync.</summary>
    [Collection("Mvx")]
    public class UploadTests : IDisposable
    {
        private readonly AppHarness _app = new AppHarness();

        public void Dispose() => _app.Dispose();

        [Fact]
        public void PendingRecordsAndFilesAreUploadedAndComeBackAsSyncedRecords()
        {
            var home = _app.OpenProject();
            var form = _app.Start(home, "Inspection");
            form.SaveAttachments(RecordSteps.Media("door.jpg"), 0, "door.jpg");
            form.SaveInspection("Door frame binds");
            var socket = _app.Open<DetailedRecordViewModel>(home, "DEF-4");
            socket.SaveAttachments(RecordSteps.Media("socket.jpg"), 0, "socket.jpg");
            new RecordMarkupSave().SaveMarkup(RecordSteps.Drawing(), "socket-markup.jpg", socket.Images.Single());

            var sync = home.SyncViewModel;
            sync.RefreshData();
            Assert.Equal(new[] { "INS-New", "DEF-4" }, sync.ViewModelsToSync.Select(pair => pair.Key.RecordDisplayID).OrderByDescending(id => id));
            Assert.Equal("2 records synced successfully \n\n 3 files uploaded", _app.Upload(home));

            Assert.Equal(("0 RECORDS TO SYNC", false), (sync.RecordCountMessage, sync.IsProcessing));
            Assert.Equal(0, RecordSteps.Count("SELECT COUNT(*) FROM Record WHERE IsPlaceholder = 1"));
            var inspection = _app.Open<DetailedRecordViewModel>(home, "INS-3");
            Assert.Equal(("Door frame binds", RecordSyncState.EndOfWorkflow, "door.jpg", false), (inspection.Description, inspection.SyncState, inspection.Images.Single().StorageKey, inspection.Images.Single().RequireUpload));
            var photo = _app.Open<DetailedRecordViewModel>(home, "DEF-4").Images.Single();
            Assert.Equal(("socket.jpg", "socket-markup.jpg", false), (photo.StorageKey, photo.Markups.Single().StorageKey, photo.RequireUpload));
        }

        [Fact]
        public void UploadIsRefusedOfflineOrWithoutAConnectionAndAFailedOneKeepsTheRecordWaiting()
        {
            var home = _app.OpenProject();
            _app.NewInspection(home, "Door frame binds");
            var sync = home.SyncViewModel;
            sync.RefreshData();

            _app.NetworkUp = false;
            sync.StartSyncCommand.Execute(null);
            Assert.Equal("You can't sync when you're not connected to the internet - please connect and try again.", _app.Alerts.Last());
            _app.NetworkUp = true;
            sync.Online = false;
            sync.StartSyncCommand.Execute(null);
            Assert.Equal("You are currently working offline, please go online to sync.", _app.Alerts.Last());
            Assert.False(sync.IsProcessing);

            // Online, but the server is gone: its error is shown and the record still waits.
            sync.Online = true;
            _app.StopServer();
            Assert.Contains("refused", _app.Upload(home));
            sync.RefreshData();
            Assert.Equal(("1 RECORDS TO SYNC", false), (sync.RecordCountMessage, sync.IsProcessing));
        }
    }
}
