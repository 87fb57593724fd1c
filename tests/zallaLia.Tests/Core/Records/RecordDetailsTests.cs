using System;
using System.Linq;
using Xunit;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Plans;

namespace zallaLia.Tests.Core.Records
{
    /// <summary>Job 10: a record's details and the actions on it, against the sync server.</summary>
    [Collection("Mvx")]
    public class RecordDetailsTests : IDisposable
    {
        private readonly AppHarness _app = new AppHarness();

        public void Dispose() => _app.Dispose();

        [Fact]
        public void DetailsShowFieldsLinksAndAttachmentsAndContinueTheWorkflow()
        {
            var home = _app.OpenProject();
            var leak = _app.Open<DetailedRecordViewModel>(home, "DEF-2");
            Assert.Equal(new[] { "Defect", "Assignment and sign-off", "Record comments" }, leak.Sections.Select(section => section.Title));
            var fields = leak.Sections.SelectMany(section => section.Fields).ToDictionary(field => field.Name.Split(',')[0]);
            Assert.Equal(("Pat Planner", "Plumbing", "Tapware specification"), (fields["Assigned to"].Value, fields["Trades"].Value, fields["Specification"].HyperlinkText));
            Assert.Equal("Plumber booked for Thursday morning.", fields["Pat Planner"].Value);

            // Linked to and from: DEF-1 links to INS-2.
            var tile = _app.Open<DetailedRecordViewModel>(home, "DEF-1");
            Assert.Equal("INS-2", tile.LinkedTo.Single().RecordDisplayID);
            tile.ShowLinkedItemsCommand.Execute(null);
            _app.Top<RecordLinkViewModel>().LinkedTo.Single().ListItemTappedCommand.Execute(null);
            Assert.Equal("DEF-1", _app.Top<DetailedRecordViewModel>().LinkedFrom.Single().RecordDisplayID);

            tile.SaveAttachments(RecordSteps.Media("crack.jpg"), 0, "crack.jpg");
            Assert.Equal("crack.jpg", _app.Open<DetailedRecordViewModel>(home, "DEF-1").Images.Single().StorageKey);

            // The next node is the "Assessment" choice; closing without repair leads to the sign-off.
            Assert.True(tile.CanContinueWorkflow);
            tile.ContinueWorkflow.Execute(null);
            var choice = _app.Top<ChoiceViewModel>();
            Assert.Equal("Assessment: Repair required, Close without repair", choice.Title + ": " + string.Join(", ", choice.Choices.Select(option => option.Title)));
            choice.Choices[1].ItemTappedCommand.Execute(null);
            var signOff = _app.Top<FormViewModel>();
            Assert.Equal(("Sign-off", "Open"), (signOff.Title, signOff.Field("Status").OptionValueDisplay));
            signOff.Sign("Sign-off");
            signOff.Save();
            tile.UpdateAfterAction();
            Assert.Equal((RecordSyncState.PendingChanges, false), (tile.SyncState, tile.CanContinueWorkflow));
        }

        [Fact]
        public void RollBackAndRemovingUnsyncedFilesAskFirstAndDropOnlyWhatWaitsForUpload()
        {
            var home = _app.OpenProject();
            var tile = _app.Open<DetailedRecordViewModel>(home, "DEF-1");
            tile.ContinueWorkflow.Execute(null);
            _app.Top<ChoiceViewModel>().Choices[1].ItemTappedCommand.Execute(null);
            var signOff = _app.Top<FormViewModel>();
            signOff.Sign("Sign-off");
            signOff.Save();
            tile.SaveAttachments(RecordSteps.Media("crack.jpg"), 0, "crack.jpg");

            _app.Answer(cancel: true);
            tile.DisplayDeleteFilesConfirmation.Execute(null);
            Assert.True(RecordSteps.Stored("crack.jpg"));
            _app.Answer("yes");
            tile.DisplayDeleteFilesConfirmation.Execute(null);
            Assert.False(RecordSteps.Stored("crack.jpg"));
            Assert.Empty(_app.Open<DetailedRecordViewModel>(home, "DEF-1").Images);
            Assert.Equal(2, RecordSteps.Count("SELECT COUNT(*) FROM RecordFrame WHERE RecordID = ?", tile.ObjectID));

            _app.Answer("yes");
            tile.DisplayRollbackConfirmation.Execute(null);
            Assert.Equal((RecordSyncState.Normal, true), (tile.SyncState, tile.CanContinueWorkflow));
            Assert.Equal(0, RecordSteps.Count("SELECT COUNT(*) FROM RecordFrame WHERE RecordID = ?", tile.ObjectID));
            home.SyncViewModel.RefreshData();
            Assert.Equal("0 RECORDS TO SYNC", home.SyncViewModel.RecordCountMessage);
        }

        [Fact]
        public void APinAddedToARecordIsUploadedOnceAndLeavesTheOtherPinsAlone()
        {
            var home = _app.OpenProject();
            var leak = _app.Open<DetailedRecordViewModel>(home, "DEF-2");
            leak.AddPinToPlan.Execute(null);
            _app.Top<PlanGroupListViewModel>().PlanGroups.Single().ListGroupTappedCommand.Execute(null);
            _app.Top<PlanListViewModel>().Plans.Single(plan => plan.Name == "Level 1").ListItemTappedCommand.Execute(null);
            var plan = _app.Top<PlanViewModel>();
            // As the plan view does on a long press for a record being pinned.
            plan.CreateRecordPinWorkflow(new NewPin { WorkflowID = plan.AllAvailableWorkflows.First().ObjectID, XLocation = 0.6, YLocation = 0.4 });
            _app.Top<ProjectViewModel>();

            Assert.StartsWith("1 record synced successfully", _app.Upload(home));
            string Pins(int record) => RecordSteps.Text("SELECT GROUP_CONCAT(XLocation, ' ') FROM (SELECT XLocation FROM PlanLink WHERE RecordID = ? ORDER BY XLocation)", record);
            Assert.Equal(("0.55", "0.6 0.82"), (Pins(1), Pins(2)));
            Assert.Equal(0, RecordSteps.Count("SELECT COUNT(*) FROM PlanLink WHERE IsPlaceholder = 1"));
            // Only the pin was sent: the record stays at its node.
            Assert.Equal("Repair", _app.Open<DetailedRecordViewModel>(home, "DEF-2").StepName);
        }
    }
}
