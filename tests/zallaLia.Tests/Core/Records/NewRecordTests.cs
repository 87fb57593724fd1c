using System;
using System.Linq;
using Cirrious.CrossCore;
using Xunit;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Workflows;

namespace zallaLia.Tests.Core.Records
{
    /// <summary>Job 11: a new record through a workflow's forms and choices, against the sync server.</summary>
    [Collection("Mvx")]
    public class NewRecordTests : IDisposable
    {
        private readonly AppHarness _app = new AppHarness();

        public void Dispose() => _app.Dispose();

        [Fact]
        public void AFormIsRefusedWithItsMessagesUntilFilledInWithinLimitsAndWithAnAttachment()
        {
            // The fit-out task needs an attachment and counts "Progress %" as its completion.
            var home = _app.OpenProject("pat.planner@example.com", "planning2");
            var task = _app.Start(home, "Fit-out task");
            task.Field("Progress %").IntegerValue = 120;
            task.Save();
            Assert.Equal(new[] { "Field 'Task' is required.", "Field 'Task' is invalid: String cannot be just spaces.", "This record require an attachment",
                "120% is not a valid percentage" }, task.ValidationResult);
            Assert.Equal(string.Join(Environment.NewLine, task.ValidationResult), _app.Alerts.Last());
            Assert.Same(task, _app.Shown.Last());

            task.Field("Task").StringValue = "Skirting - 102";
            task.Field("Progress %").IntegerValue = 100;
            task.SaveAttachments(RecordSteps.Media("skirting.jpg"), task.RecordId, "skirting.jpg");
            task.Save();
            Assert.Contains(task, _app.Closed);
            Assert.Equal(1, RecordSteps.Count("SELECT COUNT(*) FROM RecordFile WHERE StorageKey = 'skirting.jpg' AND RequireUpload = 1"));
        }

        [Fact]
        public void CancellingOrRollingBackAsksFirstAndThenDropsTheRecord()
        {
            var home = _app.OpenProject();
            var form = _app.Start(home, "Inspection");
            form.Field("Notes").StringValue = "Not needed";
            _app.Answer(cancel: true);
            form.ConfirmCancelWorkflow.Execute(null);
            Assert.DoesNotContain(form, _app.Closed);
            Assert.NotNull(Mvx.Resolve<ISessionContext>().GetRemoteWorkflowContext(form.WorkflowContext.UniqueIdentifier));

            _app.Answer("yes");
            form.ConfirmCancelWorkflow.Execute(null);
            Assert.Contains(form, _app.Closed);
            Assert.Null(Mvx.Resolve<ISessionContext>().GetRemoteWorkflowContext(form.WorkflowContext.UniqueIdentifier));
            Assert.Equal(12, RecordSteps.Count("SELECT COUNT(*) FROM Record"));

            // A saved placeholder reopened: its form's "Rollback Changes" deletes it once confirmed.
            _app.NewInspection(home, "Door frame binds");
            home.RecordListViewModel.Rows().First().ListItemTappedCommand.Execute(null);
            var reopened = _app.Top<FormViewModel>();
            _app.Answer("yes");
            reopened.DisplayDeleteConfirmation.Execute(null);
            Assert.Contains(reopened, _app.Closed);
            Assert.Equal(12, RecordSteps.Count("SELECT COUNT(*) FROM Record"));
        }

        [Fact]
        public void AFollowUpStartedFromAFieldIsLinkedToItsRecordAndUploadedWithIt()
        {
            var home = _app.OpenProject();
            var details = _app.Start(home, "Report a defect");
            details.Field("Title").StringValue = "Door sticks";
            details.Pick("Location", "Level 2 - Bedroom");
            details.Field("Date found").DateTimeValue = new DateTime(2025, 4, 1);
            details.Save();
            _app.Top<ChoiceViewModel>().Choices.Single(option => option.Title == "Repair required").ItemTappedCommand.Execute(null);
            var repair = _app.Top<FormViewModel>();
            repair.Pick("Assigned to", "Pat Planner");
            repair.Pick("Status", "Open");
            var followUp = repair.Field("Follow-up inspection");
            followUp.BooleanValue = true;
            Assert.True(followUp.CanStartWorkflowAndBoolEnabled);

            // The project has plans, so a plan is offered first; without one, the field's workflows.
            followUp.StartFormFieldWorkflow.Execute(null);
            _app.Top<FormFieldWorkflowPlansViewModel>().StartWithoutPlan.Execute(null);
            var workflows = _app.Top<FormFieldWorkflowsViewModel>();
            workflows.ItemSelectedCommand.Execute(workflows.AvailableWorkflows.Single(workflow => workflow.Name == "Inspection"));
            _app.Top<FormViewModel>().SaveInspection("Door frame binds");
            repair.UpdateOnViewRefresh();
            Assert.True(followUp.HasLinkedRecords);
            followUp.ShowLinkedRecords.Execute(null);
            Assert.Equal("Door frame binds", _app.Top<RecordFieldAssociatedRecordsViewModel>().Records.Single().Description);
            repair.Save();
            var signOff = _app.Top<FormViewModel>();
            signOff.Sign("Sign-off");
            signOff.Save();

            // One entry to upload, the defect, carrying the inspection; both come back linked.
            home.SyncViewModel.RefreshData();
            Assert.Equal("1 RECORDS TO SYNC", home.SyncViewModel.RecordCountMessage);
            Assert.StartsWith("2 records synced successfully", _app.Upload(home));
            var defect = _app.Open<DetailedRecordViewModel>(home, "DEF-5");
            defect.AllFields.Single(field => field.Name == "Follow-up inspection").ShowLinkedRecords.Execute(null);
            Assert.Equal("INS-3", _app.Top<RecordFieldAssociatedRecordsViewModel>().Records.Single().RecordDisplayID);
        }
    }
}
