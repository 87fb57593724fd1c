// Jobs 5-7, 13 and 14 on the app's screens through stubs/AndroidHost against stubs/SyncServer: the initial sync, the project home and
// its side menu, the project list, switching user, the upload, attachment download and the project resync.
using System;
using System.Linq;
using Xunit;

namespace zallaLia.Tests.Android
{
    /// <summary>
    /// Runs HostAndServer.OpenProject and then further commands, checking the printed screens.
    /// Screen order is checked by comparing the IndexOf positions of screen headers within an
    /// output slice, and the slice is passed as the assertion message so a failure prints it. The
    /// tests cover the side menu's sections, reopening a project already on the device, uploading a
    /// pending record with a photo, downloading missing attachments, and a resync followed by a
    /// switch to another user who uploads a new unit.
    /// </summary>
    [Collection("Mvx")]
    public class ProjectScreenTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test runs against its own device and
        /// server.
        /// </summary>
        private readonly HostAndServer _device = new HostAndServer();

        public void Dispose() => _device.Dispose();

        [Fact]
        public void TheInitialSyncOpensTheProjectHomeWhoseSideMenuShowsEachSection()
        {
            // Menu rows are visited by index; rows 3, 4 and 5 are followed straight by the next
            // row with no back, and row 8 goes to the project list, where row 0 reopens the same
            // project.
            var output = _device.Run(HostAndServer.OpenProject.Concat(new[]
            {
                "row projectMenu 1", "back", "row projectMenu 2", "back", "row projectMenu 3", "row projectMenu 4", "row projectMenu 5", "row projectMenu 0",
                "row projectMenu 6", "back", "row projectMenu 7", "back", "row projectMenu 8", "wait Harbour View Apartments", "row projectList 0", "wait DashboardPages", "back", "back", "back"
            }).ToArray());

            // The sync screens can print across both commands, so the two slices are joined before
            // the order is checked.
            var sync = output.After("row projectList 0", 0) + output.After("wait DashboardPages", 0);
            var screens = new[] { "== InitialSyncView", "#simpleProgressBar ProgressBar", "== CacheConstructionView", "== ProjectFragmentActivity \"Dashboards\"" }
                .Select(text => sync.IndexOf(text, StringComparison.Ordinal)).ToList();
            // Zip pairs each position with the next one, so positions 10, 40, 90 and 150 pass; a
            // missing screen gives -1 after a larger value and breaks the rise, and the first
            // check catches a missing first screen.
            Assert.True(screens[0] >= 0 && screens.Zip(screens.Skip(1)).All(pair => pair.First < pair.Second), sync);
            Assert.Contains("#UserName TextView \"Sam Field\"", sync);
            // The Open defects widget must count 3 records from the downloaded project.
            Assert.Contains("TextView \"Open defects\"\n        TextView \"3\"", sync);
            foreach (var section in new[] { "Dashboards", "Records", "Progress Schedules", "Plans", "Calendars", "QR Code", "Project Resync", "Switch User", "Project List" })
                Assert.Contains("TextView \"" + section + "\"", sync);

            Assert.Contains("== RecordListView \"Records\"", output.After("row projectMenu 1"));
            Assert.Contains("== ProgressScheduleListView", output.After("row projectMenu 2"));
            Assert.Contains("TextView \"Level plans\"", output.After("row projectMenu 3"));
            // The expected header is built from today's date in the current culture's month
            // format, so it follows the clock of the test run.
            Assert.Contains("#calendarMonthHeader TextView \"" + DateTime.Today.ToString("MMMM yyyy"), output.After("row projectMenu 4"));
            Assert.Contains("#ButtonScanCode Button", output.After("row projectMenu 5"));
            Assert.Contains("#DashboardPages ViewPager", output.After("row projectMenu 0"));
            Assert.Contains("== ProjectResyncView \"Project Resync\"", output.After("row projectMenu 6"));
            Assert.Contains("== UserProfileListView \"Profiles\"", output.After("row projectMenu 7"));
            Assert.Contains("== ProjectListView \"Projects\"", output.After("row projectMenu 8"));
            // A project already on the device only has its caches built again.
            var again = output.After("row projectList 0") + output.After("wait DashboardPages");
            Assert.DoesNotContain("== InitialSyncView", again);
            Assert.True(again.IndexOf("== CacheConstructionView", StringComparison.Ordinal) < again.IndexOf("== ProjectFragmentActivity", StringComparison.Ordinal), again);
            // Back from the home, opened again or first, reaches the project list under it.
            Assert.StartsWith("== ProjectListView", output.After("back", -3));
            Assert.StartsWith("== ProjectListView", output.After("back"));
        }

        [Fact]
        public void SyncUploadsThePendingRecordWithItsPhotoAndShowsTheResult()
        {
            // The first tap online leaves the app offline, so the first sync is refused; the
            // second tap brings it back and the second sync uploads DEF-2 with its photo.
            var output = _device.Run(HostAndServer.OpenProject.Concat(new[]
            {
                "row projectMenu 1", "tap DEF-2", "tab ATTACHMENTS", "tap Add photo", "popup Take photo", "camera " + _device.Photo, "back", "back",
                "menu Sync", "wait DEF-2", "tap online", "tap sync", "dialog OK", "tap online", "tap sync", "wait Button1"
            }).ToArray());

            var pending = output.After("menu Sync") + output.After("wait DEF-2");
            Assert.Contains("#recordCount TextView \"1 RECORDS TO SYNC\"", pending);
            Assert.Contains("TextView \"DEF-2\"\n    TextView \"Defect\"\n    TextView \"Leaking tap in bathroom\"", pending);
            // The "\\n" in the expected text is a literal backslash and n, matched as the dialog
            // prints it.
            Assert.Equal(new[] { "You are currently working offline, please go online to sync.", "1 record synced successfully \\n\\n 1 file uploaded" }, output.Since("menu Sync").DialogMessages());
            Assert.Contains("#recordCount TextView \"0 RECORDS TO SYNC\"", output.LastScreen());
        }

        [Fact]
        public void AttachmentsNotOnTheDeviceAreDownloadedWhenAsked()
        {
            // The download is waited out until the list reports 0 files to download.
            var output = _device.Run(HostAndServer.OpenProject.Concat(new[] { "menu Download Attachments", "tap download", "wait 0 files to download" }).ToArray());

            var list = output.After("menu Download Attachments");
            Assert.Contains("#progressMessage TextView \"1 files to download\"", list);
            Assert.Contains("TextView \"Record \"\n    TextView \"4\"", list);
            Assert.DoesNotContain("error:", output);
            // With the single file downloaded, the last screen lists no rows.
            Assert.DoesNotContain("- row 0", output.LastScreen());
        }

        [Fact]
        public void AProjectResyncAsksFirstThenDownloadsTheProjectAgainAndReopensIt()
        {
            // Then Pat, switched to, uploads a new unit: its result shows once and the unit comes back into Pat's database.
            var output = _device.Run(HostAndServer.OpenProject.Concat(new[] { "row projectMenu 6", "tap resync", "dialog OK", "wait DashboardPages" }).Concat(HostAndServer.SwitchToPat).Concat(new[]
            {
                "menu New Record", "tap Add a unit", "type #23 Unit 7", "type #24 3", "menu Save", "back",
                "menu Sync", "tap sync", "wait Button1", "dialog OK", "back", "row projectMenu 1"
            }).ToArray());

            // The resync asks before downloading, naming the project in its question.
            Assert.Contains("TextView \"Download Harbour View Apartments again, including its files? This can take a while.\"", output.After("tap resync"));
            // Like reopening a known project, the resync must skip the initial sync screen and
            // build the caches before showing the home.
            var resync = output.After("dialog OK", 1) + output.After("wait DashboardPages", 1);
            Assert.DoesNotContain("== InitialSyncView", resync);
            Assert.True(resync.IndexOf("== CacheConstructionView", StringComparison.Ordinal) < resync.IndexOf("== ProjectFragmentActivity", StringComparison.Ordinal), resync);
            // After the resync, the All records widget still counts the 11 records.
            Assert.Contains("TextView \"All records\"\n        TextView \"11\"", resync.LastScreen());
            // Pat's new unit has no files, so the result reports 0 files uploaded.
            Assert.Contains("TextView \"1 record synced successfully \\n\\n 0 files uploaded\"", output.After("tap sync") + output.After("wait Button1"));
            // No "-- dialog" block may follow the last dialog OK.
            Assert.DoesNotContain("-- dialog", output.After("dialog OK"));
            // The uploaded unit takes the display ID UNIT-3, after UNIT-1 and UNIT-2 from the
            // downloaded data.
            Assert.Contains("#recordDisplayId TextView \"UNIT-3\"", output.After("row projectMenu 1"));
        }
    }
}
