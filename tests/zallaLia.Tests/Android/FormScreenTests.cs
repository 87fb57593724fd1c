// Jobs 11 and 12 on the app's screens through stubs/AndroidHost against stubs/SyncServer: a new record through the workflow
// list, its forms, choice and form-field workflow with each field type, validation, save, abandon and roll back; photos, videos
// and documents of a form, rotated, marked up and deleted.
using System;
using System.IO;
using System.Linq;
using Android.Graphics;
using Xunit;

namespace zallaLia.Tests.Android
{
    /// <summary>
    /// Drives the app's screens end to end: each test runs the host with
    /// HostAndServer.OpenProject's commands followed by its own, then checks the printed output
    /// with After, Since and LastScreen, and finally reads the project database and the app's files
    /// folder to see what was stored. Every test owns a DeviceSession, so its data folder and
    /// server are its own and are removed on Dispose. The xUnit "Mvx" collection keeps these tests
    /// from running in parallel with the other tests of that collection.
    /// </summary>
    [Collection("Mvx")]
    public class FormScreenTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so each test gets a fresh data folder and
        /// server here.
        /// </summary>
        private readonly DeviceSession _session = new DeviceSession();

        /// <summary>
        /// Stops the session's device and deletes the app's data folder once the test's database
        /// reads are done.
        /// </summary>
        public void Dispose() => _session.Dispose();

        /// <summary>
        /// Puts OpenProject's commands first, so each test's own commands start from the opened
        /// project.
        /// </summary>
        private string Run(params string[] commands) => _session.Run(HostAndServer.OpenProject.Concat(commands).ToArray());

        [Fact]
        public void ANewDefectGoesThroughItsFormsChoiceAndAFieldsWorkflowWithEachFieldTypeAndIsSaved()
        {
            // Fills #1 to #9 of the defect form and saves, picks "Repair required", fills #10 to
            // #13 and saves with a URL that has no protocol (refused). It retypes #11 with https,
            // runs the workflow from #14 to a new Inspection and saves it, visits the linked
            // records, saves the repair form, signs, saves again, then opens the records list and
            // goes back to the dashboards.
            var output = Run(
                "menu New Record", "tap Report a defect",
                "type #1 Cracked window pane", "tap #2", "item 4", "tap #3", "item 0", "item 2", "dialog Ok",
                "type #5 Two", "item 0", "type #6 3",
                "tap #7", "type DatePicker 2025-04-01", "dialog OK",
                "tap #8", "type TimePicker 14:30", "dialog OK", "tap #9",
                "menu Save", "tap Repair required",
                "tap #10", "item 1", "tap #13", "item 2", "type hyperlinkText Glazing specification", "type #11 example.com/glazing.pdf",
                "tap #12", "type DatePicker 2025-04-09", "dialog OK", "tap #12 1", "type TimePicker 17:00", "dialog OK",
                "menu Save", "dialog OK", "type #11 https://example.com/glazing.pdf",
                "tap #14", "tap Start workflow", "menu Skip Plan Selection", "tap Inspection",
                "tap #17", "dialog OK", "tap #18", "item 4", "tap #19", "item 2", "tap #20", "item 1", "type #21 Door frame binds", "menu Save",
                "tap Linked records", "back", "menu Save",
                "tap Sign", "touch DrawingView 40 40 400 200", "dialog Save", "menu Save",
                "back", "row projectMenu 1", "back");

            // The new-record screen lists both workflows, "Report a defect" at row 0.
            Assert.Contains("== NewRecordView \"New Record\"\n#workflowList MvxListView\n  - row 0\n    TextView \"Report a defect\"\n  - row 1\n    TextView \"Inspection\"",
                output.After("menu New Record"));
            // Typing "Two" into #5 offers a single suggestion, which "item 0" then picks.
            Assert.Contains("#5 FieldViewModelAutoCompleteTextView \"Two\" suggestions: 0 \"Two tiles cracked beside the kitchen island, probably from a dropped tool.\"",
                output.After("type #5 Two"));
            // The last screen printed after ticking #9 shows every filled field before the first
            // save.
            var details = output.After("tap #9").LastScreen();
            foreach (var field in new[] { "#1 FieldViewModelAutoCompleteTextView \"Cracked window pane\"", "#2 TextView \"Level 2 - Bedroom\"",
                "#3 TextView \"Carpentry, Painting\"", "#5 FieldViewModelAutoCompleteTextView \"Two tiles cracked", "#6 EditText \"3\"",
                "#7 TextView \"04/01/2025\"\n      Button", "TextView \"Required\" gone\n      #8 TextView \"14:30\"\n      Button", "#9 CheckBox \"\" checked" })
                Assert.Contains(field, details);
            // The second argument picks the occurrence, counted from 0, so this checks what the
            // first "menu Save" led to: the Assessment choice list.
            Assert.Contains("== ChoiceFragmentActivity \"\"\n  #title_view TextView \"Assessment\"\nMvxListView\n  - row 0\n    TextView \"Repair required\"", output.After("menu Save", 0));
            // Save 1 is refused because #11 holds "example.com/glazing.pdf"; the "dialog OK" and
            // the retyped https URL that follow are what let the workflow go on.
            Assert.Contains("TextView \"Field 'Specification' is invalid: Url is missing Protocol (http:// or https://).\"", output.After("menu Save", 1));
            // Starting the workflow opens the plan selector first; the next command skips it.
            Assert.Contains("== FormFieldWorkflowPlansFragmentActivity \"Plan Selector\"", output.After("tap Start workflow"));
            Assert.Contains("== FormFieldWorkflowsFragmentActivity \"Workflow Selector\"", output.After("menu Skip Plan Selection"));
            // Picking "Inspection" opens that definition's form inside the workflow.
            Assert.Contains("TextView \"Inspection\"\n    FormFieldsLayout\n      TextView \"Inspection date\"", output.After("tap Inspection"));
            // Back on the repair form, the follow-up's linked inspection is listed.
            Assert.Contains("Button \"Linked records\"", output.After("menu Save", 2).LastScreen());
            // The inspection saved by save 2 appears as the repair form's single linked record,
            // with its placeholder id "INS-New".
            Assert.Contains("== RecordFieldAssociatedRecordsView \"Linked Records\"\n#records MvxListView\n  - row 0\n    TextView \"INS-New\"\n    TextView \"Inspection\"\n    TextView \"Door frame binds\"",
                output.After("tap Linked records"));
            // Save 3 stores the repair form and moves on to the Sign-off form, whose #15 already
            // reads "In progress".
            Assert.Contains("TextView \"Sign-off\"\n    FormFieldsLayout\n      TextView \"Status\"\n      TextView \"Required\"\n      #15 TextView \"In progress\"", output.After("menu Save", 3));
            Assert.Contains("toast: \"Signature Saved!\"", output.After("dialog Save"));
            Assert.Contains("== NewRecordView", output.After("menu Save", 4));
            // The records list opened from the project menu shows the defect under its placeholder
            // id "DEF-New".
            Assert.Contains("#recordDisplayId TextView \"DEF-New\"", output.After("row projectMenu 1"));
            // Back on the dashboards, the counts include the new records.
            Assert.Contains("TextView \"Failed inspections\"\n        TextView \"2\"\n      - row 3\n        TextView \"All records\"\n        TextView \"13\"", output.LastScreen());

            // Reads the database the app left behind; the using declaration closes it before
            // Dispose deletes the folder.
            using var database = _session.Database();
            // The defect is the placeholder record of definition 1; the inspection is a
            // placeholder too, but of another definition.
            var defect = database.ExecuteScalar<int>("SELECT ID FROM Record WHERE IsPlaceholder AND RecordDefinitionID = 1");
            // The query joins every non-empty value of the record's frames as "field=value", using
            // the choice key where there is no field, ordered by frame then field. Field 3 appears
            // twice, once for each of the two items picked; the date holds midnight, and the time
            // is stored on the year-1 date.
            Assert.Equal("1=Cracked window pane; 2=6; 3=10; 3=11; 5=Two tiles cracked beside the kitchen island, probably from a dropped tool.; 6=3; "
                + "7=2025-04-01T00:00:00; 8=0001-01-01T14:30:00; 9=True; choice=4; 10=13; 12=2025-04-09T17:00:00; 13=2; 14=True; 15=2",
                database.ExecuteScalar<string>(@"SELECT GROUP_CONCAT(IFNULL(FormFieldID, ChoiceKey) || '=' || Value, '; ') FROM (SELECT RecordFrameValue.* FROM RecordFrameValue
                    JOIN RecordFrame ON RecordFrame.ID = RecordFrameID WHERE RecordID = ? AND Value <> '' ORDER BY [Order], FormFieldID)", defect));
            // Hyperlink fields keep their URL and link text in a separate table; the stored URL is
            // the retyped https one.
            Assert.Equal("https://example.com/glazing.pdf Glazing specification", database.ExecuteScalar<string>(@"SELECT Value || ' ' || HyperlinkText
                FROM RecordFrameHyperlinkValue JOIN RecordFrame ON RecordFrame.ID = RecordFrameID WHERE RecordID = ?", defect));
            // The signature is kept as a storage key naming a file in the app's files folder,
            // checked on the next line.
            var signature = database.ExecuteScalar<string>("SELECT StorageKey FROM RecordFrameSignatureValue JOIN RecordFrame ON RecordFrame.ID = RecordFrameID WHERE RecordID = ?", defect);
            Assert.True(File.Exists(_session.AppFile(signature)), signature);
        }

        [Fact]
        public void AFormIsRefusedUntilFilledInAndAbandonedOrRolledBackAfterAsking()
        {
            // Saves an empty inspection, is asked about abandoning on home (No stays, Yes leaves),
            // then fills and saves it, opens it from the records list and rolls it back.
            var output = Run(
                "menu New Record", "tap Inspection", "menu Save", "dialog OK", "menu home", "dialog No", "menu home", "dialog Yes",
                "tap Inspection", "tap #17", "dialog OK", "tap #18", "item 4", "tap #19", "item 2", "tap #20", "item 1", "menu Save",
                "back", "row projectMenu 1", "tap INS-New", "menu Rollback Changes", "dialog OK", "row projectMenu 1");

            // The four required-field messages come in one text; the expected "\\n" means the
            // printed text holds a backslash and n, not a line break.
            Assert.Contains("TextView \"Field 'Inspection date' is required.\\nField 'Location' is required.\\nField 'Inspector' is required.\\nField 'Result' is required.\"",
                output.After("menu Save", 0));
            Assert.Contains("-- dialog\n  TextView \"Abandon changes?\"", output.After("menu home", 0));
            // Answering No keeps the unsaved form open.
            Assert.Contains("== FormFragmentActivity", output.After("dialog No").LastScreen());
            Assert.Contains("== NewRecordView", output.After("dialog Yes", 0).LastScreen());
            Assert.Contains("== NewRecordView", output.After("menu Save", 1).LastScreen());
            Assert.Contains("#recordDisplayId TextView \"INS-New\"", output.After("row projectMenu 1", 0));
            // An existing record's menu offers both Save and Rollback Changes.
            Assert.Contains("menu: #0 \"Save\", #0 \"Rollback Changes\"", output.After("tap INS-New"));
            Assert.Contains("-- dialog\n  TextView \"Roll back the changes made to this record?\"", output.After("menu Rollback Changes"));
            // After the rollback, the records list no longer shows the record.
            Assert.DoesNotContain("INS-New", output.After("row projectMenu 1", 1));
            using var database = _session.Database();
            // No placeholder record remains, so the rollback deleted the new record rather than
            // only its changes.
            Assert.Equal(0, database.ExecuteScalar<int>("SELECT COUNT(*) FROM Record WHERE IsPlaceholder"));
        }

        [Fact]
        public void PhotosVideosAndDocumentsAreAddedRotatedMarkedUpDeletedAndSavedWithTheirThumbnails()
        {
            // A 64x48 JPEG made at test time; "camera <path>" hands it to the app as the camera's
            // result.
            var photo = _session.CameraFile("door.jpg");
            // Takes a photo, rotates it, draws on it in red with undo and redo, declines to clear
            // and saves the markup. It adds two more photos, deletes two, adds and deletes a
            // video, adds another video and a PDF that is then opened, and finally fills the
            // required fields and saves.
            var output = Run(
                "menu New Record", "tap Inspection",
                "tap Add photo", "popup Take photo", "camera " + photo, "tap rotateImageButton",
                "tap markupButton", "tap markup_btn_showTools", "tap markup_btn_pencil", "tap markup_btn_thickBold",
                "tap markup_btn_textColor", "tap markup_btn_red", "touch DrawingView 1000 1380 1075 1435",
                "tap markup_btn_undoDrawing", "tap markup_btn_redoDrawing", "menu Clear", "dialog No", "menu Save",
                "tap Add photo", "popup Add photo", "camera " + _session.CameraFile("wall.jpg", 80, 40),
                "tap Add photo", "popup Add photo", "camera " + _session.CameraFile("roof.jpg", 40, 40),
                "touch imagePager 900 100 100 100", "touch imagePager 900 100 100 100", "tap deleteImageButton", "dialog Yes",
                "touch imagePager 900 100 100 100", "tap deleteImageButton", "dialog Yes",
                "tap Add video", "popup Add video", "camera " + _session.CameraFile("walk.mp4"), "tap recordDetailedEditDelete", "dialog Yes",
                "tap Add video", "popup Take video", "camera " + _session.CameraFile("lift.mp4"),
                "tap Add document", "popup Add document", "camera " + _session.CameraFile("spec.pdf"), "row lstDocuments 0",
                "tap #17", "dialog OK", "tap #18", "item 4", "tap #19", "item 2", "tap #20", "item 1", "menu Save");

            // The take-photo popup raises the image-capture intent, which waits for a camera file
            // or a cancel.
            Assert.Contains("> intent android.media.action.IMAGE_CAPTURE  waits: camera <file> | cancel", output.Since("popup Take photo"));
            Assert.Contains("#txtVideosTitle TextView \"Pictures (  1 )\"", output.After("camera " + photo));
            Assert.Contains("#imagePager ViewPager\n    ImageView image=64x48", output.After("camera " + photo));
            // Rotating swaps the 64x48 photo to 48x64.
            Assert.Contains("#imagePager ViewPager\n    ImageView image=48x64", output.After("tap rotateImageButton"));
            // The markup screen shows the rotated photo, not the original.
            Assert.Contains("== RecordFileView \"\"\nmenu: menu_clear \"Clear\", menu_markup \"Save\"\n#markup_picture ImageView image=48x64", output.After("tap markupButton"));
            Assert.Contains("#markup_btn_pencil ImageButton @markup_button_pencil_selected", output.After("tap markup_btn_pencil"));
            Assert.Contains("#markup_btn_red ImageButton", output.After("tap markup_btn_textColor"));
            Assert.Contains("TextView \"Are you sure you wish to clear the markup?\"", output.After("menu Clear"));
            // The photo page shows the photo with its markup on top.
            Assert.Contains("toast: \"Saved\"", output.After("menu Save", 0));
            Assert.Contains("#imagePager ViewPager\n    ImageView image=48x64+", output.After("menu Save", 0));
            Assert.Contains("TextView \"Delete Image\"", output.After("tap deleteImageButton"));
            Assert.Contains("#txtVideosTitle TextView \"Pictures (  2 )\"", output.After("camera " + _session.CameraFile("wall.jpg", 80, 40)));
            // The pager keeps the pages beside the one shown: the new photo, then the marked-up one.
            Assert.Contains("#imagePager ViewPager\n    ImageView image=80x40\n    ImageView image=48x64+", output.After("camera " + _session.CameraFile("wall.jpg", 80, 40)));
            // Deleting the last of three photos, then the last of two, leaves the marked-up one.
            Assert.Contains("#txtVideosTitle TextView \"Pictures (  2 )\"\n  Button \"Add photo\"\n  #imagePager ViewPager\n    ImageView image=80x40\n    ImageView image=48x64+", output.After("dialog Yes", 0));
            Assert.Contains("#txtVideosTitle TextView \"Pictures (  1 )\"\n  Button \"Add photo\"\n  #imagePager ViewPager\n    ImageView image=48x64+", output.After("dialog Yes", 1));
            Assert.Contains("#txtImagesTitle TextView \"Videos (  1 )\"", output.After("camera " + _session.CameraFile("walk.mp4")));
            // Deleting the first video brings its count back to 0 before the second video is
            // taken.
            Assert.Contains("#txtImagesTitle TextView \"Videos (  0 )\"", output.After("dialog Yes", 2));
            Assert.Contains("toast: \"Video Saved!\"", output.After("camera " + _session.CameraFile("lift.mp4")));
            Assert.Contains("#lstDocuments ListView\n    - row 0\n      #documentNameTextView TextView \"spec.pdf\"", output.After("camera " + _session.CameraFile("spec.pdf")));
            // Opening the PDF row sends exactly one VIEW intent, for a content URI with the PDF
            // type.
            Assert.Single(output.Split('\n'), line => line.StartsWith("> intent android.intent.action.VIEW content://") && line.EndsWith(".pdf application/pdf (shown outside the app)"));
            Assert.Contains("== NewRecordView", output.After("menu Save", 1).LastScreen());

            using var database = _session.Database();
            // Files still waiting for upload, in ID order: the marked-up photo, the "lift" video
            // (the "walk" one was deleted) and the PDF; "-" stands for a null thumbnail or file
            // name.
            var keys = database.QueryScalars<string>("SELECT StorageKey || ' ' || IFNULL(ThumbnailUrl, '-') || ' ' || IFNULL(Filename, '-') FROM RecordFile WHERE RequireUpload ORDER BY ID");
            Assert.Equal(3, keys.Count);
            // Only the photo's entry must carry a thumbnail key between its storage key and file
            // name.
            Assert.Matches(@"^\S+\.jpg \S+ ", keys[0]);
            Assert.Matches(@"^\S+\.mp4 ", keys[1]);
            Assert.Matches(@"^\S+\.pdf .*spec\.pdf$", keys[2]);
            var thumbnail = keys[0].Split(' ')[1];
            Assert.True(File.Exists(_session.AppFile(thumbnail)), thumbnail);
            // The markup file is found through the RecordFile of the photo's storage key.
            var markup = database.ExecuteScalar<string>("SELECT MarkupFile.StorageKey FROM MarkupFile JOIN RecordFile ON RecordFile.ID = RecordFileID WHERE RecordFile.StorageKey = ?", keys[0].Split(' ')[0]);
            // The markup has the drawing area's size (the 48x64 photo across the screen's width), and the pencil's red line,
            // drawn over the photo's bottom right corner, is at the markup's.
            var drawn = BitmapFactory.DecodeFile(_session.AppFile(markup));
            // The 48x64 photo stretched to the screen's 1080 width is 1080 x 64*1080/48 = 1440
            // high.
            Assert.Equal((1080, 1440), (drawn.Width, drawn.Height));
            // Both points lie on the stroke from (1000,1380) to (1075,1435): at x=1060,
            // y=1380+60*55/75=1424; at x=1030, y=1380+30*55/75=1402. Each pixel must be
            // non-transparent, strongly red and low in green.
            Assert.All(new[] { drawn.GetPixel(1060, 1424), drawn.GetPixel(1030, 1402) },
                pixel => Assert.True((pixel >> 24 & 0xff) > 0 && (pixel >> 16 & 0xff) > 200 && (pixel >> 8 & 0xff) < 60, pixel.ToString("x")));
        }

        [Fact]
        public void AWidePhotoKeepsItsSizeWhenRotatedAndOpenedFilesStayWithTheAppWhenSharedStorageFails()
        {
            // Shared storage can't be written: a file stands where the app's Download folder would be.
            Directory.CreateDirectory(System.IO.Path.Combine(_session.Data, "sdcard", "Download"));
            // An empty file named zallaLia stands where the app's Download subfolder would go, so
            // that folder can't be created.
            File.WriteAllText(System.IO.Path.Combine(_session.Data, "sdcard", "Download", "zallaLia"), "");
            // Adds a 4000x1000 photo and rotates it, plays a video and cancels the player, opens a
            // PDF, then fills the required fields and saves.
            var output = Run(
                "menu New Record", "tap Inspection",
                "tap Add photo", "popup Add photo", "camera " + _session.CameraFile("panorama.jpg", 4000, 1000), "tap rotateImageButton",
                "tap Add video", "popup Add video", "camera " + _session.CameraFile("walk.mp4"), "tap ImageView 1", "cancel",
                "tap Add document", "popup Add document", "camera " + _session.CameraFile("spec.pdf"), "row lstDocuments 0",
                "tap #17", "dialog OK", "tap #18", "item 4", "tap #19", "item 2", "tap #20", "item 1", "menu Save");

            // The pager shows the photo at half size; the file is rotated at its full size.
            Assert.Contains("#imagePager ViewPager\n    ImageView image=2000x500", output.After("camera " + _session.CameraFile("panorama.jpg", 4000, 1000)));
            Assert.Contains("> intent android.intent.action.VIEW video/*", output.Since("tap ImageView 1"));
            // Opening the document fails with a toast, since it would need the blocked shared
            // folder.
            Assert.Contains("toast: \"Unable to open the file, please try again.\"", output.After("row lstDocuments 0"));
            Assert.Contains("== NewRecordView", output.After("menu Save").LastScreen());

            using var database = _session.Database();
            // The only JPEG record, split into its storage key and thumbnail key.
            var photo = database.QueryScalars<string>("SELECT StorageKey || ' ' || ThumbnailUrl FROM RecordFile WHERE StorageKey LIKE '%.jpg'").Single().Split(' ');
            // The stored file holds the rotated photo at full size: 4000x1000 becomes 1000x4000.
            Assert.Equal((1000, 4000), Size(photo[0]));
            // The thumbnail's longest side is under twice the standard 100.
            Assert.Equal((31, 125), Size(photo[1]));
            // The played video was copied for the player into the app's cache, not into shared storage.
            var copy = Assert.Single(Directory.GetFiles(System.IO.Path.Combine(_session.Data, "cache"), "*.mp4", SearchOption.AllDirectories));
            // The cached copy keeps the video's storage key as its file name.
            Assert.Equal(System.IO.Path.GetFileName(copy), database.ExecuteScalar<string>("SELECT StorageKey FROM RecordFile WHERE StorageKey LIKE '%.mp4'"));
        }

        /// <summary>
        /// Decodes a file of the app's files folder by its key and returns its width and height.
        /// </summary>
        private (int, int) Size(string key)
        {
            var bitmap = BitmapFactory.DecodeFile(_session.AppFile(key));
            return (bitmap.Width, bitmap.Height);
        }
    }
}
