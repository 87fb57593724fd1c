using System;
using System.Collections.ObjectModel;
using System.Linq;
using Cirrious.CrossCore;
using Xunit;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Attachment;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Tests.Core.Records
{
    /// <summary>Job 12: photos, videos and documents of a form or a record, their markups, deleting one.</summary>
    [Collection("Mvx")]
    public class AttachmentTests : IDisposable
    {
        private readonly AppHarness _app = new AppHarness();

        public void Dispose() => _app.Dispose();

        [Fact]
        public void AttachmentsAreKeptWithAFormOrARecordAndPhotosMarkedUp()
        {
            var home = _app.OpenProject();
            var form = _app.Start(home, "Inspection");
            foreach (var name in new[] { "door.jpg", "walk.mp4", "spec.pdf", "notes.txt" })
                form.SaveAttachments(RecordSteps.Media(name), form.RecordId, name);
            Assert.Equal(("door.jpg", "walk.mp4", "spec.pdf"), (form.Images.Single().StorageKey, form.Videos.Single().StorageKey, form.Documents.Single().StorageKey));
            new FormMarkupSave().SaveMarkup(RecordSteps.Drawing(), "door-markup.png", form.Images.Single());
            Assert.True(RecordSteps.Stored("door-markup.png"));
            // Deleting the video as its pager does: the file goes, then the entry.
            Mvx.Resolve<IAttachmentRepository>().DeletePhoto(new RecordFileViewModel { RecordID = form.RecordId, StorageKey = "walk.mp4" });
            form.Videos = new ObservableCollection<RecordFileViewModel>();
            Assert.False(RecordSteps.Stored("walk.mp4"));

            form.SaveInspection("Door frame binds");
            var id = home.RecordListViewModel.Rows().First().ObjectID;
            Assert.Equal("door.jpg spec.pdf", RecordSteps.Text("SELECT GROUP_CONCAT(StorageKey, ' ') FROM (SELECT StorageKey FROM RecordFile WHERE RecordID = ? AND RequireUpload ORDER BY ID)", id));
            Assert.Equal(1, RecordSteps.Count("SELECT COUNT(*) FROM MarkupFile JOIN RecordFile ON RecordFile.ID = RecordFileID WHERE RecordID = ? AND MarkupFile.StorageKey = 'door-markup.png'", id));
            Assert.True(RecordSteps.Stored(RecordSteps.Text("SELECT ThumbnailUrl FROM RecordFile WHERE StorageKey = 'door.jpg'")));

            // On a stored record the photo and its markup wait for upload at once.
            var socket = _app.Open<DetailedRecordViewModel>(home, "DEF-4");
            socket.SaveAttachments(RecordSteps.Media("socket.jpg"), 0, "socket.jpg");
            new RecordMarkupSave().SaveMarkup(RecordSteps.Drawing(), "socket-markup.png", socket.Images.Single());
            var photo = _app.Open<DetailedRecordViewModel>(home, "DEF-4").Images.Single();
            Assert.Equal(("socket.jpg", "socket-markup.png", true), (photo.StorageKey, photo.Markups.Single().StorageKey, photo.Markups.Single().RequireUpload));
            home.SyncViewModel.RefreshData();
            Assert.Equal("2 RECORDS TO SYNC", home.SyncViewModel.RecordCountMessage);
        }

        [Fact]
        public void APhotoAddedInTheFormOfAStoredRecordIsStoredOnce()
        {
            var home = _app.OpenProject();
            _app.Open<DetailedRecordViewModel>(home, "DEF-1").ContinueWorkflow.Execute(null);
            _app.Top<ChoiceViewModel>().Choices[1].ItemTappedCommand.Execute(null);
            var signOff = _app.Top<FormViewModel>();
            signOff.SaveAttachments(RecordSteps.Media("tile.jpg"), signOff.RecordId, "tile.jpg");
            signOff.Sign("Sign-off");
            signOff.Save();
            Assert.Equal(1, RecordSteps.Count("SELECT COUNT(*) FROM RecordFile WHERE StorageKey = 'tile.jpg'"));
            Assert.Single(_app.Open<DetailedRecordViewModel>(home, "DEF-1").Images);
        }
    }
}
