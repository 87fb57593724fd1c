// Job 15 (plans) from the project home against the sync server, and the plan manager's tap and hotspot rules.
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Xunit;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Plans;

namespace zallaLia.Tests.Core.Project
{
    [Collection("Mvx")]
    public class PlanTests : IDisposable
    {
        /// <summary>Both plans are 1024 x 768.</summary>
        private static readonly ImageDimensions PlanSize = new ImageDimensions(1024, 768);
        private readonly AppHarness _app = new AppHarness();

        public void Dispose() => _app.Dispose();

        private static Tap TapAt(double x, double y) => new Tap((float)(x * 1024), (float)(y * 768), 1);

        /// <summary>From the project home: the plan groups, the group's plans, then the first plan.</summary>
        private PlanViewModel OpenLevel1()
        {
            var home = _app.OpenProject();
            home.SelectMenuItemCommand.Execute(new MenuSelectorViewModel { ProjectSideBarSections = ProjectSideBarSections.Plans });
            var group = Assert.Single(_app.WaitFor<PlanGroupViewModel>().PlanGroups);
            group.ListGroupTappedCommand.Execute(null);
            var plans = _app.WaitFor<PlanListViewModel>().Plans;
            Assert.Equal(new[] { "Level 1", "Level 2" }, plans.Select(plan => plan.Name));
            plans[0].ListItemTappedCommand.Execute(null);
            return _app.WaitFor<PlanViewModel>();
        }

        [Fact]
        public void APinOfARecordWhoseFormFailsValidationIsNotSaved()
        {
            var plan = OpenLevel1();
            // Inspection 6 pinned from its details, through "Report a defect", whose required fields it does not have.
            (plan.PinRecordID, plan.PinRecordDefinitionID) = (6, 2);
            var newPin = plan.PlanManager.GetNewPinFromTouchLocation(TapAt(0.8, 0.2), PlanSize, plan);
            newPin.WorkflowID = plan.AllAvailableWorkflows.Single(workflow => workflow.Name == "Report a defect").ObjectID;
            var shown = _app.Shown.Count;

            Assert.Contains("Field 'Title' is required.", Assert.Throws<InvalidOperationException>(() => plan.CreateRecordPinWorkflow(newPin)).Message);

            Assert.Equal(shown, _app.Shown.Count);
            var links = Mvx.Resolve<IRepository<PlanLink>>().All.Where(link => link.RecordID == 6);
            Assert.Equal(new[] { 2 }, links.Select(link => link.PlanID));
        }

        [Fact]
        public void PlansWithoutAGroupAreListedUnderUnassignedLast()
        {
            var home = _app.OpenProject();
            Mvx.Resolve<IDataContext>().UserDatabaseConnection.Execute("UPDATE Plan SET PlanGroupID = 0 WHERE Name = 'Level 2'");
            var groups = home.PlanGroupViewModel;
            groups.RefreshViewModel();

            Assert.Equal(new[] { ("Level plans", 1), ("UNASSIGNED", 1) }, groups.PlanGroups.Select(group => (group.Name, group.PlanCount)));
            groups.PlanGroups[1].ListGroupTappedCommand.Execute(null);
            Assert.Equal(new[] { "Level 2" }, _app.WaitFor<PlanListViewModel>().Plans.Select(plan => plan.Name));
        }

        [Fact]
        public void ATapSelectsTheVisiblePinsUnderItOrElseTheVisiblePinsOfItsHotspot()
        {
            var plan = OpenLevel1();
            plan.ClusteringEnabled = false;
            void Tap(double x, double y) => plan.PlanManager.SetSelectedDataOnViewModel(TapAt(x, y), PlanSize, plan, new List<ClusteredPoint>());
            int[] Active() => plan.ActivePins.Select(pin => pin.RecordID).OrderBy(id => id).ToArray();

            // Within the tap's reach of pin 4, in the lobby hotspot with pin 5.
            Tap(0.26, 0.35);
            Assert.Equal((4, true, true, 1), (plan.SelectedPin.RecordID, plan.IsDuplicatePinMenuToDisplay, plan.ShowRecordPreviewOverlay, plan.SelectedHotspot.ID));
            Assert.Equal(new[] { 4, 5 }, Active());

            // Out of reach of any pin: the hotspot's pins.
            Tap(0.1, 0.45);
            Assert.Equal((4, false), (plan.SelectedPin.RecordID, plan.IsDuplicatePinMenuToDisplay));
            Assert.Equal(new[] { 4, 5 }, Active());

            // Nothing, and off the plan: the selection is cleared.
            foreach (var (x, y) in new[] { (0.9, 0.9), (1.2, 0.5) })
            {
                Tap(0.26, 0.35);
                Tap(x, y);
                Assert.Equal((null, false, false), (plan.SelectedHotspot, plan.ShowRecordPreviewOverlay, plan.ActivePins.Any()));
                Assert.Null(plan.SelectedPin);
            }

            // Pins the filter hides are neither tapped nor listed with their hotspot.
            plan.FilterViewModel.ToggleSelection(plan.FilterViewModel.Items.Single(definition => definition.Name == "Inspection"));
            plan.FilterViewModel.CommitPending();
            plan.ApplyFilter();
            Tap(0.25, 0.35);
            Assert.Equal((5, false), (plan.SelectedPin.RecordID, plan.IsDuplicatePinMenuToDisplay));
            Assert.Equal(new[] { 5 }, Active());
        }
    }
}
