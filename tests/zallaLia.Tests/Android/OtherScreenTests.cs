// Jobs 16-19 on the app's screens through stubs/AndroidHost against stubs/SyncServer: QR codes, the calendar, progress
// schedules, the service menu, and what the app logs to its file, reports as errors and sends as analytics.
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace zallaLia.Tests.Android
{
    /// <summary>
    /// Drives the app from an opened project through each test's own commands, then checks the
    /// host's printed screens and dialogs, the server's folder and the app's log. xUnit makes a new
    /// instance for each test, so each test gets its own DeviceSession with a fresh server and data
    /// folder, and Dispose removes them. Output is cut per command with After and Since: index 0 is
    /// the first run of a command and no index means the last. LastScreen keeps only the final
    /// screen in a slice.
    /// </summary>
    [Collection("Mvx")]
    public class OtherScreenTests : IDisposable
    {
        /// <summary>
        /// Made anew for each test; the server is already listening when the constructor returns.
        /// </summary>
        private readonly DeviceSession _session = new DeviceSession();

        public void Dispose() => _session.Dispose();

        /// <summary>
        /// OpenProject is prepended, so every test's commands start at the project home;
        /// DeviceSession.Run replaces "{server}" in all of them.
        /// </summary>
        private string Run(params string[] commands) => _session.Run(HostAndServer.OpenProject.Concat(commands).ToArray());

        [Fact]
        public void AScannedCodeOpensThePlanTheRecordOrTheRecordsOfItsValueOrSaysWhyNot()
        {
            // Each "qr" sets the code and "tap ButtonScanCode" scans it, six times in all, indexed
            // 0 to 5 below. "back" returns from an opened plan, record or list, and "dialog OK"
            // closes an error so the next scan can run.
            var output = Run("row projectMenu 5",
                "qr zallaLia:1:7:5", "tap ButtonScanCode", "back", "qr zallaLia:1:7:8", "tap ButtonScanCode", "back", "qr zallaLia:1:7:1", "tap ButtonScanCode", "back",
                "qr zallaLia:1:7:14", "tap ButtonScanCode", "dialog OK", "qr zallaLia:1:9:1", "tap ButtonScanCode", "dialog OK", "qr hello", "tap ButtonScanCode");

            Assert.Contains("#projectContent FrameLayout\n  #ButtonScanCode Button \"Scan QR code\"", output.After("row projectMenu 5"));
            // "Level 1 - Kitchen" is a hotspot of Level 1; "Electrical" the trade of DEF-4 only; "Open" the status of DEF-1 and DEF-4.
            Assert.Contains("== PlanFragmentActivity \"Level 1\"", output.After("tap ButtonScanCode", 0));
            Assert.Contains("== RecordFragmentActivity \"Defect: DEF-4\"", output.After("tap ButtonScanCode", 1));
            // LastScreen drops the screens printed before the list, so the count and ids come only
            // from the record list.
            var list = output.After("tap ButtonScanCode", 2).LastScreen();
            Assert.Contains("#recordCount TextView \"2 RECORDS\"", list);
            // Each id is the text between the first pair of quotes; Equal checks the order DEF-4
            // then DEF-1, not just the set.
            Assert.Equal(new[] { "DEF-4", "DEF-1" }, list.Split('\n').Where(line => line.Contains("#recordDisplayId")).Select(line => line.Split('"')[1]));
            Assert.Contains("-- dialog\n  TextView \"QR not assigned\"", output.After("tap ButtonScanCode", 3));
            Assert.Contains("-- dialog\n  TextView \"QR code not recognized\"", output.After("tap ButtonScanCode", 4));
            Assert.Contains("-- dialog\n  TextView \"QR code not recognized\"", output.After("tap ButtonScanCode", 5));
        }

        [Fact]
        public void TheCalendarShowsTheRecordsOfADayAndAProgressScheduleItsGridWhoseCellsOpenTheirRecords()
        {
            // From this month back to March 2025, a swipe to the right each.
            var months = (DateTime.Today.Year - 2025) * 12 + DateTime.Today.Month - 3;
            // One left-to-right drag per month, e.g. in May 2026: (2026 - 2025) * 12 + 5 - 3 = 14
            // swipes. The same sequence is used twice, because Pat's calendar opens on this month
            // again.
            var swipes = Enumerable.Repeat("touch CalendarView 100 300 900 300", months);
            var output = Run(new[] { "row projectMenu 4", "tap calendarButton", "item 1" }.Concat(swipes).Concat(new[] { "tap 17 1" }).Concat(HostAndServer.SwitchToPat).Concat(new[] { "row projectMenu 4" }).Concat(swipes)
                .Concat(new[] { "tap 14 1", "tap DEF-2", "back", "row projectMenu 2", "row progressScheduleList 0", "tap 40% Orange" }).ToArray());

            // After takes the last run of "row projectMenu 4", which is Pat's, so the header shows
            // this month before the swipes. The month name is formatted with the test's current
            // culture.
            Assert.Contains($"#calendarButton Button \"Calendars\"\n  #calendarMonthHeader TextView \"{DateTime.Today:MMMM yyyy}\"", output.After("row projectMenu 4"));
            // Sam picks the second calendar by name: 17 March has TASK-4's planned start. Pat, after Switch User, gets the first one.
            Assert.Contains("-- dialog\n  ListView\n    - row 0\n      TextView \"Inspections and targets\"\n    - row 1\n      TextView \"Works programme\"", output.After("tap calendarButton"));
            Assert.Contains("#calendarDayHeader TextView \"Monday, 17 March 2025\"\n  #calendarRecords MvxListView\n    - row 0\n      TextView \"TASK-4\"", output.After("tap 17 1"));
            // Since reads to the end from the last project open, which follows Switch User, so the
            // name shown must be Pat's.
            Assert.Contains("#UserName TextView \"Pat Planner\"", output.Since("row projectList 0"));
            var day = output.After("tap 14 1");
            // Checks that the swipes reached March 2025 before day 14 was tapped.
            Assert.Contains("#calendarMonthHeader TextView \"March 2025\"", day);
            Assert.Contains("#calendarDayHeader TextView \"Friday, 14 March 2025\"\n  #calendarRecords MvxListView\n    - row 0\n      TextView \"DEF-2\"\n      TextView \"Defect\"\n"
                + "      TextView \"Leaking tap in bathroom\"\n    - row 1\n      TextView \"TASK-2\"\n      TextView \"Fit-out task\"\n      TextView \"Tiling - 101\"", day);
            Assert.Contains("== RecordFragmentActivity \"Defect: DEF-2\"", output.After("tap DEF-2"));

            Assert.Contains("== ProgressScheduleListView \"Progress Schedules\"\n#progressScheduleList MvxListView\n  - row 0\n    TextView \"Fit-out programme\"", output.After("row projectMenu 2"));
            // The header holds three fixed columns and then one column per schedule item. Each
            // cell button shows the item's percent and colour, so "tap 40% Orange" hits UNIT-1's
            // Tiling cell.
            Assert.Contains("== ProgressScheduleView \"Fit-out programme\"\n#progressScheduleGrid LinearLayout\n  #progressScheduleHeader LinearLayout\n    TextView \"Record ID\"\n"
                + "    TextView \"Unit\"\n    TextView \"Floor\"\n    TextView \"First fix electrics\"\n    TextView \"Tiling\"\n  #progressScheduleRow LinearLayout\n    TextView \"UNIT-1\"\n"
                + "    TextView \"Apartment 101\"\n    TextView \"1\"\n    Button \"100% Green\"\n    Button \"40% Orange\"\n  #progressScheduleRow LinearLayout\n    TextView \"UNIT-2\"\n"
                + "    TextView \"Apartment 102\"\n    TextView \"1\"\n    Button \"60% Orange\"\n    Button \"0% Grey\"", output.After("row progressScheduleList 0"));
            // The cell opens its own record, TASK-2, rather than the unit.
            Assert.Contains("== RecordFragmentActivity \"Fit-out task: TASK-2\"", output.After("tap 40% Orange"));
        }

        [Fact]
        public void TheServiceMenuListsPatchesAndUploadsTheDatabaseOnlyWhereTheDebugStateEnablesIt()
        {
            // The patch goes in the server's folder before the run, so the app finds it when it
            // opens the service menu.
            Directory.CreateDirectory(Path.Combine(_session.Device.Folder, "patches"));
            File.WriteAllText(Path.Combine(_session.Device.Folder, "patches", "fix-1.sql"), "UPDATE Plan SET Name = Name;");
            // Sam opens the menu and uploads, then Pat opens it after switching. Below, index 0 of
            // "menu Service Menu" is Sam's run and no index is Pat's.
            var output = Run(new[] { "menu Service Menu", "tap Upload debug data", "dialog OK", "menu home" }.Concat(HostAndServer.SwitchToPat).Concat(new[] { "menu Service Menu", "menu home" }).ToArray());

            var menu = output.After("menu Service Menu", 0).LastScreen();
            Assert.Contains("== ServiceMenuView \"Service Menu\"\n#serviceMenuEnabled CheckBox \"Service menu enabled\" checked disabled\nTextView \"Patch files\"\n"
                + "#patchFiles MvxListView\n  - row 0\n    TextView \"fix-1.sql\"\n#uploadDebugData Button \"Upload debug data\"", menu);
            Assert.Contains("-- dialog\n  TextView \"Debug data uploaded.\"", output.After("tap Upload debug data"));
            // Exactly one file proves Sam's single upload reached the server; Pat's button is
            // gone, so no second upload can follow.
            Assert.Single(Directory.GetFiles(Path.Combine(_session.Device.Folder, "debug-uploads")));
            // Pat's debug state has the menu off: no patch files, no upload.
            Assert.Contains("#serviceMenuEnabled CheckBox \"Service menu enabled\" unchecked disabled\nTextView \"Patch files\"\n#patchFiles MvxListView\n#uploadDebugData Button \"Upload debug data\" gone",
                output.After("menu Service Menu").LastScreen());
            // The last "menu home" is Pat's, and it must land back on the project home.
            Assert.Contains("== ProjectFragmentActivity", output.After("menu home"));
        }

        [Fact]
        public void TheAppLogsReportsErrorsAndSendsAnalytics()
        {
            // StopServer waits until the host has printed the screen for the commands before it,
            // then kills the server. "tap Download" therefore fails, and "wait" holds until the
            // failure message appears.
            var output = Run("row projectMenu 4", "menu Download Attachments", DeviceSession.StopServer, "tap Download", "wait 1 files could not be downloaded.");

            // Analytics: a screen view for each section of the project home shown.
            Assert.Contains("analytics: uid=12 cd=Harbour View Apartments - DashboardFragment t=screenview cd1=Northbank Construction cd2=Harbour View Apartments", output);
            Assert.Contains("analytics: uid=12 cd=Harbour View Apartments - CalendarFragment t=screenview", output.After("row projectMenu 4"));
            // The error reporter gets the failed download; the log file has the screens shown and the error.
            var download = output.Since("tap Download");
            Assert.Contains("TextView \"1 files could not be downloaded.\"", download);
            // The URL is built from the session's address because the server's port is picked free
            // at start.
            Assert.Contains("error report: [Error (Handled/Exception), Error (Handled/App), Sync] Attachment Downloader - failed to download http://" + _session.Device.Server
                + "/files/photo-defect-4.png 3 times", download);
            // Single requires exactly one file in the log folder.
            var log = File.ReadAllText(Directory.GetFiles(Path.Combine(_session.Data, "files", "iSnaglogs")).Single());
            Assert.Contains(": Info : Project View - Shown", log);
            Assert.Contains("Attachment Downloader - failed to download", log);
        }
    }
}
