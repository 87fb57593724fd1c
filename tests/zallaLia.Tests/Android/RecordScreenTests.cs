// Jobs 8-10 on the app's screens through stubs/AndroidHost against stubs/SyncServer: dashboards, the record list, record details.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace zallaLia.Tests.Android
{
    /// <summary>
    /// Opens the project through HostAndServer and checks the dashboard widgets, the record list's
    /// sorting and filtering, record details and their workflow, and removing or rolling back
    /// unsynced changes. Rows turns the last printed screen into a list of display IDs and writes a
    /// four-space-indented TextView, a section header, as "[name]", so the order of records and
    /// headers can be compared as one array. The details test also reads the server's state.json
    /// from the device folder to confirm what the upload stored.
    /// </summary>
    [Collection("Mvx")]
    public class RecordScreenTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own device and server
        /// folder.
        /// </summary>
        private readonly HostAndServer _device = new HostAndServer();

        public void Dispose() => _device.Dispose();

        /// <summary>The record display IDs of the list rows (and section headers) on this part of the output's last screen.</summary>
        private static string[] Rows(string output) => Regex.Matches(output.LastScreen(), "#recordDisplayId TextView \"([^\"]*)\"|^    TextView \"([^\"]*)\"", RegexOptions.Multiline)
            .Select(match => match.Groups[1].Success ? match.Groups[1].Value : "[" + match.Groups[2].Value + "]").ToArray();

        [Fact]
        public void ADashboardWidgetOpensTheRecordsItsFilterMatches()
        {
            // Tapping a widget by its label opens the records that widget counts.
            var output = _device.Run(HostAndServer.OpenProject.Concat(new[] { "tap Open defects" }).ToArray());

            var widgets = output.After("wait DashboardPages", 0) + output.After("row projectList 0", 0);
            // The four widgets must appear as rows 0 to 3 with counts 3, 0, 1 and 11, in that
            // order.
            Assert.Contains("TextView \"Open defects\"\n        TextView \"3\"\n      - row 1\n        TextView \"Assigned to me\"\n        TextView \"0\"\n"
                + "      - row 2\n        TextView \"Failed inspections\"\n        TextView \"1\"\n      - row 3\n        TextView \"All records\"\n        TextView \"11\"", widgets);
            var records = output.After("tap Open defects");
            Assert.Contains("== RecordListView \"Records\"", records);
            Assert.Contains("#recordCount TextView \"3 RECORDS\"", records.LastScreen());
            // The three open defects must be listed exactly as DEF-4, DEF-2, DEF-1.
            Assert.Equal(new[] { "DEF-4", "DEF-2", "DEF-1" }, Rows(records));
        }

        [Fact]
        public void TheRecordListSortsFiltersAndOpensARecord()
        {
            // The first filter picks item 0, then under Groups item 2 twice, confirms two Ok
            // dialogs and applies with Done; the second filter ticks item 2 and leaves by All.
            var output = _device.Run(HostAndServer.OpenProject.Concat(new[]
            {
                "row projectMenu 1", "menu Sort by Due Date", "menu Sort by Date Modified",
                "menu Filter", "item 0", "tap Groups", "item 2", "item 2", "dialog Ok", "dialog Ok", "tap Done",
                "menu Filter", "item 2", "tap All", "tap DEF-1"
            }).ToArray());

            // The unfiltered list shows all 11 records, and their order is checked exactly.
            Assert.Equal(new[] { "DEF-4", "DEF-2", "INS-2", "TASK-2", "INS-1", "DEF-1", "TASK-3", "TASK-1", "TASK-4", "UNIT-2", "UNIT-1" }, Rows(output.After("row projectMenu 1")));
            Assert.Contains("#recordCount TextView \"11 RECORDS\"", output.After("row projectMenu 1"));
            // Sorting by due date puts an [Overdue Records] header first, and the seven IDs on the
            // last screen follow it in this order.
            Assert.Equal(new[] { "[Overdue Records]", "TASK-1", "TASK-3", "INS-1", "INS-2", "TASK-2", "DEF-2", "TASK-4" }, Rows(output.After("menu Sort by Due Date")));
            // Sorting by date modified brings DEF-4 back to the top.
            Assert.Equal("DEF-4", Rows(output.After("menu Sort by Date Modified")).First());
            Assert.Contains("TextView \"Record Defintion\"", output.After("menu Filter", 0));
            // The first item 2 opens the Status dialog.
            Assert.Contains("-- dialog\n  TextView \"Status\"", output.After("item 2", 0));
            // Defects whose status is Open; the Inspection ticked next is dropped by All, which closes without applying.
            Assert.Equal(new[] { "DEF-4", "DEF-1" }, Rows(output.After("tap Done")));
            // Only two records match the applied filter, and the count line agrees.
            Assert.Contains("#recordCount TextView \"2 RECORDS\"", output.After("tap Done"));
            Assert.Equal(new[] { "DEF-4", "DEF-1" }, Rows(output.After("tap All")));
            Assert.Contains("== RecordFragmentActivity \"Defect: DEF-1\"", output.After("tap DEF-1"));
        }

        [Fact]
        public void RecordDetailsShowFieldsAttachmentsAndLinkedRecordsAndContinueTheWorkflow()
        {
            // UNIT-1 is opened and left first, then DEF-2's link is tapped. DEF-1 is then opened
            // for its attachments, its linked records and the workflow: Repair required, field #10
            // set to item 2 and saved, field #15 set to item 1, a signature drawn and saved, then
            // a sync.
            var output = _device.Run(HostAndServer.OpenProject.Concat(new[]
            {
                "row projectMenu 1", "tap UNIT-1", "back", "tap DEF-2", "tap Tapware specification", "back", "tap DEF-1", "tab ATTACHMENTS", "menu Linked Records (1)", "tap INS-2", "back", "back", "menu Continue Workflow",
                "tap Repair required", "tap #10", "item 2", "menu Save", "tap #15", "item 1", "tap Sign", "touch DrawingView 40 40 400 200", "dialog Save", "menu Save",
                "back", "back", "menu Sync", "tap sync", "wait Button1"
            }).ToArray());

            // A record without attachments shows its fields too.
            Assert.Contains("TextView \"Floor\"\n    TextView \"1\"", output.After("tap UNIT-1"));
            var leak = output.After("tap DEF-2");
            Assert.Contains("tabs: *DETAILS* | ATTACHMENTS", leak);
            // DEF-2 as downloaded is assigned to Pat Planner.
            Assert.Contains("TextView \"Assigned to\"\n      TextView \"Pat Planner\"", leak);
            Assert.Contains("TextView \"Tapware specification\"", leak);
            // The link opens its address, not its shown text.
            Assert.Contains("> intent android.intent.action.VIEW https://example.com/specs/tapware.pdf", output.Since("tap Tapware specification"));
            var tile = output.After("tap DEF-1");
            // DEF-1's menu offers Continue Workflow and one linked record.
            Assert.Contains("menu: #0 \"Continue Workflow\", LinkedRecordsMenuButton \"Linked Records (1)\"", tile);
            Assert.Contains("TextView \"Title\"\n      TextView \"Cracked floor tile\"", tile);
            Assert.Contains("tabs: DETAILS | *ATTACHMENTS*", output.After("tab ATTACHMENTS"));
            // The document count is printed with padding spaces and must be matched as printed.
            Assert.Contains("#txtDocumentsTitle TextView \"Documents (  0 )\"", output.After("tab ATTACHMENTS"));
            var links = output.After("menu Linked Records (1)");
            Assert.Contains("== RecordLinkView \"Linked Records: DEF-1\"", links);
            Assert.Contains("#linkedTo MvxListView\n  - row 0\n    TextView \"INS-2\"", links);
            Assert.Contains("== RecordFragmentActivity \"Inspection: INS-2\"", output.After("tap INS-2"));
            var choice = output.After("menu Continue Workflow");
            // Continue Workflow opens a choice screen titled Assessment with both outcomes.
            Assert.Contains("== ChoiceFragmentActivity", choice);
            Assert.Contains("#title_view TextView \"Assessment\"", choice);
            Assert.Contains("TextView \"Repair required\"", choice);
            Assert.Contains("TextView \"Close without repair\"", choice);
            // The downloaded defect has a field per definition, so the repair form opens; the assignee and the signature show in its rows.
            Assert.Contains("TextView \"Repair\"", output.After("tap Repair required"));
            var signedOff = output.After("menu Save").LastScreen();
            // Item 2 chosen for field #10 shows Sam as the assignee after the save.
            Assert.Contains("TextView \"Assigned to\"\n      TextView \"Sam Field\"", signedOff);
            Assert.Contains("TextView \"Sign-off\"\n      MvxImageView", signedOff);
            // Single fails unless exactly one dialog follows menu Sync.
            Assert.StartsWith("1 record synced successfully", output.Since("menu Sync").DialogMessages().Single());
            // The server holds the assignee (user 12, Sam), the status Closed (option 3) and the signature's file.
            using var state = JsonDocument.Parse(File.ReadAllText(Path.Combine(_device.Folder, "state.json")));
            // The first project's objects are searched for the single Record with Id 1, and its F
            // object holds the fields keyed by field number.
            var fields = state.RootElement.GetProperty("Projects")[0].GetProperty("Objects").EnumerateArray()
                .Single(o => o.GetProperty("T").GetString() == "Record" && o.GetProperty("Id").GetInt32() == 1).GetProperty("F");
            // Comparing both values as one tuple shows both of them when either is wrong.
            Assert.Equal((12, 3), (fields.GetProperty("10").GetProperty("O")[0].GetInt32(), fields.GetProperty("7").GetProperty("O")[0].GetInt32()));
            // Field 12's Sig names the signature's file, which must exist under the device
            // folder's files.
            Assert.True(File.Exists(Path.Combine(_device.Folder, "files", fields.GetProperty("12").GetProperty("Sig").GetString())));
        }

        [Fact]
        public void RemovingUnsyncedFilesAndRollingBackAskFirst()
        {
            // A photo is added to DEF-2; a rollback is then confirmed, a file removal is cancelled
            // once and confirmed once, and the record is reopened.
            var output = _device.Run(HostAndServer.OpenProject.Concat(new[]
            {
                "row projectMenu 1", "tap DEF-2", "tab ATTACHMENTS", "tap Add photo", "popup Take photo", "camera " + _device.Photo,
                "menu Rollback Changes", "dialog OK", "menu Remove Unsynced Files", "dialog Cancel", "menu Remove Unsynced Files", "dialog OK", "back", "tap DEF-2"
            }).ToArray());

            var photo = output.After("camera " + _device.Photo);
            // With a photo pending, the menu offers both removing unsynced files and rolling back.
            Assert.Contains("menu: #0 \"Remove Unsynced Files\", #0 \"Rollback Changes\"", photo);
            Assert.Contains("#txtVideosTitle TextView \"Pictures (  1 )\"", photo);
            Assert.Contains("TextView \"Remove the files of this record that are not synced yet?\"", output.After("menu Remove Unsynced Files", 0));
            // Cancel keeps the pending photo.
            Assert.Contains("#txtVideosTitle TextView \"Pictures (  1 )\"", output.After("dialog Cancel"));
            // The confirmed removal leaves no pictures.
            Assert.Contains("#txtVideosTitle TextView \"Pictures (  0 )\"", output.After("dialog OK", 2));
            Assert.Contains("TextView \"Roll back the changes made to this record?\"", output.After("menu Rollback Changes"));
            // The open record's menu follows each action: the photo stays after the rollback, then goes.
            Assert.Contains("menu: #0 \"Remove Unsynced Files\", #0 \"Continue Workflow\"\n", output.After("dialog OK", 1).LastScreen());
            Assert.Contains("menu: #0 \"Continue Workflow\"\n", output.After("dialog OK", 2).LastScreen());
            // Opened again, the record is back at its step with nothing to upload.
            var again = output.After("tap DEF-2").LastScreen();
            // Reopened, the record offers only Continue Workflow.
            Assert.Contains("menu: #0 \"Continue Workflow\"\n", again);
            Assert.Contains("#txtVideosTitle TextView \"Pictures (  0 )\"", again);
        }
    }
}
