// Job 15 on the app's screens through stubs/AndroidHost against stubs/SyncServer: plan groups, plans, the plan viewer (tiles
// from the .pak, pins and hotspots placed; GL draws nothing), a tapped pin, the pin filter, a long press for a new pinned
// record, the list of pins tapped together, a duplicated pin and a pin added from a record's details. Level 1 fills the
// 1080 px wide screen: a plan point (x, y) is at (1080 x, 810 y); a long-pressed pin is lifted 202 px above the finger.
using System;
using System.Linq;
using Xunit;

namespace zallaLia.Tests.Android
{
    [Collection("Mvx")]
    public class PlanScreenTests : IDisposable
    {
        private static readonly string[] OpenLevel1 = HostAndServer.OpenProject.Concat(new[] { "row projectMenu 3", "tap Level plans", "tap Level 1" }).ToArray();

        private readonly DeviceSession _session = new DeviceSession();

        public void Dispose() => _session.Dispose();

        [Fact]
        public void ATappedPinOpensItsRecordAndTheFilterKeepsTheChosenRecordTypes()
        {
            var output = _session.Run(OpenLevel1.Concat(new[]
            {
                "touch PlanSurfaceView 594 260", "item 0", "back",
                "menu Filter", "item 2", "tap Done", "touch PlanSurfaceView 594 260", "touch PlanSurfaceView 324 140"
            }).ToArray());

            Assert.Contains("#projectContent FrameLayout\n  MvxListView\n    - row 0\n      TextView \"Level plans\"\n      TextView \"2\"", output.After("row projectMenu 3"));
            Assert.Contains("== PlanListActivity \"Plans\"\nMvxListView\n  - row 0\n    TextView \"Level 1\"\n    TextView \"4\"\n  - row 1\n    TextView \"Level 2\"\n    TextView \"2\"",
                output.After("tap Level plans"));
            Assert.Contains("== PlanFragmentActivity \"Level 1\"\nmenu: #0 \"Filter\", #1 \"Toggle Pins\", #2 \"Toggle Hotspots\"\nPlanSurfaceView", output.After("tap Level 1"));
            // Pin 1 at (0.55, 0.3).
            Assert.Contains("-- dialog\n  TextView \"Defect: Cracked floor tile\"\n  ListView\n    - row 0\n      TextView \"Go To Details\"\n    - row 1\n      TextView \"Duplicate Record\"",
                output.After("touch PlanSurfaceView 594 260", 0));
            Assert.Contains("== RecordFragmentActivity \"Defect: DEF-1\"", output.After("item 0"));
            Assert.Contains("TextView \"Record Defintion\"\n  ListView\n    - row 0 unchecked\n      TextView \"Defect\"", output.After("menu Filter"));
            Assert.Contains("- row 2 checked\n      TextView \"Inspection\"", output.After("item 2"));
            // Only inspections show: the defect's pin no longer answers, the lobby inspection's (0.3, 0.15) does.
            Assert.Equal("", output.After("touch PlanSurfaceView 594 260", 1));
            Assert.Contains("-- dialog\n  TextView \"Inspection: Lobby finishes checked; all good.\"", output.After("touch PlanSurfaceView 324 140"));
        }

        [Fact]
        public void ALongPressStartsAPinnedRecordAndPinsTappedTogetherAreListedAndDuplicated()
        {
            var output = _session.Run(OpenLevel1.Concat(new[]
            {
                "hold PlanSurfaceView 335 332", "item 1", "tap #17", "dialog OK", "tap #19", "item 2", "tap #20", "item 1", "menu Save",
                "touch PlanSurfaceView 329 162", "tap #13", "item 1", "touch PlanSurfaceView 648 405", "dialog Ok"
            }).ToArray());

            Assert.Contains("-- dialog\n  TextView \"Choose Workflow\"\n  ListView\n    - row 0\n      TextView \"Report defect\"\n    - row 1\n      TextView \"Start inspection\"",
                output.After("hold PlanSurfaceView 335 332"));
            // The pin went into the lobby hotspot: its location is set from it.
            Assert.Contains("TextView \"Location\"\n      TextView \"Required\"\n      TextView \"\"\n      TextView \"\"\n      TextView \"\"\n      TextView \"Level 1 - Lobby\"",
                output.After("item 1", 0));
            Assert.Contains("== PlanFragmentActivity \"Level 1\"", output.After("menu Save").LastScreen());
            // The new pin at (0.31, 0.16) and the lobby inspection's are under the finger together.
            Assert.Contains("-- dialog\n  MvxListView\n    - row 0\n      #5 LinearLayout\n        TextView \"INS-1\"\n        TextView \"Inspection\"\n"
                + "        TextView \"Lobby finishes checked; all good.\"\n    - row 1\n      #13 LinearLayout\n        TextView \"INS-New\"", output.After("touch PlanSurfaceView 329 162"));
            Assert.Contains("-- dialog\n  TextView \"Inspection: \"\n  ListView\n    - row 0\n      TextView \"Go To Details\"\n    - row 1\n      TextView \"Duplicate Record\"",
                output.After("tap #13"));
            Assert.Contains("-- dialog\n  TextView \"Duplicate pin?\"", output.After("touch PlanSurfaceView 648 405"));
            var copy = output.After("dialog Ok");
            Assert.Contains("== FormFragmentActivity \"New Record\"", copy);
            Assert.Contains("#20 TextView \"Fail\"", copy);

            using var database = _session.Database();
            var link = database.Query<Link>("SELECT XLocation, YLocation, IsPlaceholder FROM PlanLink WHERE RecordID = 13").Single();
            Assert.Equal((0.31, 0.16, true), (Math.Round(link.XLocation, 2), Math.Round(link.YLocation, 2), link.IsPlaceholder));
        }

        [Fact]
        public void AddPinToPlanPinsARecordThatHasNone()
        {
            // A device whose pin for DEF-1 was never placed: the project synced, then its plan link taken out.
            _session.Run(HostAndServer.OpenProject);
            int pins;
            using (var database = _session.Database())
                pins = database.ExecuteScalar<int>("SELECT COUNT(*) FROM PlanLink") - database.Execute("DELETE FROM PlanLink WHERE RecordID = ?", 1) + 1;
            var output = _session.Run(HostAndServer.SignIn.Concat(new[]
            {
                "row projectList 0", "wait DashboardPages", "row projectMenu 1", "tap DEF-1", "menu Add Pin to Plan", "tap Level plans", "tap Level 1", "hold PlanSurfaceView 756 688",
                "menu Sync", "tap sync", "wait Button1"
            }).ToArray());

            Assert.Contains("menu: #0 \"Continue Workflow\", #0 \"Add Pin to Plan\"", output.After("tap DEF-1"));
            Assert.Contains("== PlanGroupListActivity \"PlanGroups\"", output.After("menu Add Pin to Plan"));
            // No workflow to choose: the pin at (0.7, 0.6) goes straight to the record, and the project's home is back.
            Assert.StartsWith("== ProjectFragmentActivity \"Dashboards\"", output.After("hold PlanSurfaceView 756 688"));
            Assert.StartsWith("1 record synced successfully", output.Since("menu Sync").DialogMessages().Single());
            // Uploaded once, the pin comes back from the server and the other records' pins stay.
            using (var database = _session.Database())
            {
                var link = database.Query<Link>("SELECT XLocation, YLocation, IsPlaceholder FROM PlanLink WHERE RecordID = 1").Single();
                Assert.Equal((0.7, 0.6, false), (Math.Round(link.XLocation, 2), Math.Round(link.YLocation, 2), link.IsPlaceholder));
                Assert.Equal(pins, database.ExecuteScalar<int>("SELECT COUNT(*) FROM PlanLink"));
            }
        }

        private class Link
        {
            public double XLocation { get; set; }
            public double YLocation { get; set; }
            public bool IsPlaceholder { get; set; }
        }
    }
}
