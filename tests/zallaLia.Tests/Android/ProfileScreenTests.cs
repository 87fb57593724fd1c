// Jobs 2-4 on the app's screens through stubs/AndroidHost against stubs/SyncServer: adding a profile, signing in, profile upkeep.
using System;
using System.Linq;
using Xunit;

namespace zallaLia.Tests.Android
{
    /// <summary>
    /// Drives the app through scripted screen commands on a fresh HostAndServer and checks the
    /// printed screens and dialog texts. Each test passes one command list to Run, then cuts the
    /// output by command with After, Since and LastScreen, while DialogMessages gives the dialog
    /// texts in the order shown. The first test walks the add-profile form through each refusal to
    /// a new profile. The second refuses a wrong PIN before signing in. The third resets a PIN
    /// behind a password check and deletes the profile.
    /// </summary>
    [Collection("Mvx")]
    public class ProfileScreenTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the test class for each test, so every test gets its own
        /// device and server, and Dispose releases them when that test ends.
        /// </summary>
        private readonly HostAndServer _device = new HostAndServer();

        public void Dispose() => _device.Dispose();

        [Fact]
        public void AddingAProfileShowsEachRefusalThenTheNewProfile()
        {
            // The tries go in form order: no PIN, then the three-digit PIN 123, then the
            // mismatched 1234 and 1243, then offline, then the wrong password, each refusal closed
            // with OK before the next try; the last try waits for Button1 before its dialog is
            // closed and fieldwork1 is typed.
            var output = _device.Run(
                "tap addProfile", "type email sam.field@example.com", "type password not-the-password", "type server {server}", "tap add", "dialog OK",
                "type pin 123", "type confirmPin 123", "tap add", "dialog OK",
                "type pin 1234", "type confirmPin 1243", "tap add", "dialog OK",
                // Offline (the profile list's switch), then online again with a new form.
                "back", "tap online", "tap addProfile", "type email sam.field@example.com", "type server {server}", "type pin 1234", "type confirmPin 1234", "tap add", "dialog OK",
                "back", "tap online", "tap addProfile", "type email sam.field@example.com", "type password not-the-password", "type server {server}",
                "type pin 1234", "type confirmPin 1234", "tap add", "wait Button1", "dialog OK",
                "type password fieldwork1", "tap add", "wait fullNameTextView");

            // Equal compares the whole list in order, so a changed refusal text, an extra dialog
            // or a refusal in another place fails here.
            Assert.Equal(new[]
            {
                "You must enter a PIN number.", "Pin number must be at least 4 digits long", "The PIN numbers do not match.",
                "You are currently working offline. Please go online to continue.",
                "The e-mail address or password is not correct. For an account, contact support@vendor.example."
            }, output.DialogMessages());
            var profiles = output.LastScreen();
            Assert.StartsWith("== UserProfileListView \"Profiles\"", profiles);
            Assert.Contains("#fullNameTextView TextView \"Sam Field\"", profiles);
            // The environment line must show the same address the test reads from _device.Server,
            // in parentheses.
            Assert.Contains($"#environmentTextView TextView \"({_device.Server})\"", profiles);
        }

        [Fact]
        public void SigningInRefusesAWrongPinThenUpgradesTheUserDatabaseAndListsTheProjects()
        {
            // AddProfile's commands make the profile first, then row 0 is opened with the wrong
            // PIN 4321 and two dialogs are closed before SignIn is added with its first command
            // skipped.
            var output = _device.Run(HostAndServer.AddProfile.Concat(new[] { "row profileList 0", "type EditText 4321", "dialog OK", "dialog OK" })
                .Concat(HostAndServer.SignIn.Skip(1)).ToArray());

            // The two dialog OK presses are checked separately: the first closes on the
            // invalid-PIN message and the second leads to the PIN prompt again.
            Assert.Contains("TextView \"Invalid PIN entered!\"", output.After("dialog OK", 0));
            Assert.Contains("TextView \"Please enter your PIN number\"", output.After("dialog OK", 1));
            var signIn = output.After("dialog OK");
            // The user database upgrade must print before the project list; the slice is passed as
            // the message, so a failure shows what was printed.
            Assert.True(signIn.IndexOf("== UserDatabaseUpgradeView", StringComparison.Ordinal) < signIn.IndexOf("== ProjectListView \"Projects\"", StringComparison.Ordinal), signIn);
            Assert.Contains("- row 0\n    TextView \"Harbour View Apartments\"", output.LastScreen());
        }

        [Fact]
        public void ThePinIsResetAfterThePasswordCheckAndAProfileIsDeletedWhenConfirmed()
        {
            // A wrong password on Reset Pin must be refused first; fieldwork1 then leads to the
            // new-PIN prompt where 9876 is set, and signing in with 9876 must reach the project
            // list before the profile is deleted.
            var output = _device.Run(HostAndServer.AddProfile.Concat(new[]
            {
                "tap manageProfiles", "row profileList 0", "dialog Reset Pin", "type EditText not-the-password", "dialog OK", "wait Incorrect Password", "dialog OK",
                "row profileList 0", "dialog Reset Pin", "type EditText fieldwork1", "dialog OK", "wait Enter your new Pin", "type EditText 9876", "dialog OK",
                "back", "row profileList 0", "type EditText 9876", "dialog OK", "wait Harbour View Apartments", "back",
                "tap manageProfiles", "row profileList 0", "dialog Delete Profile", "dialog OK", "back"
            }).ToArray());

            // Opening a profile under Manage Profiles offers exactly these two buttons, Delete
            // first.
            Assert.Contains("#Button1 Button \"Delete Profile\"\n  #Button2 Button \"Reset Pin\"", output.After("row profileList 0", 0));
            Assert.Contains("TextView \"Incorrect Password\"", output.After("wait Incorrect Password") + output.After("dialog OK", 0));
            // Reaching the project list at this dialog OK shows the new PIN 9876 was accepted.
            Assert.Contains("== ProjectListView", output.After("dialog OK", 4));
            Assert.Contains("TextView \"Are you sure you want to delete this profile?\"", output.After("dialog Delete Profile"));
            // Once the delete is confirmed, the list has no row 0 left.
            Assert.DoesNotContain("- row 0", output.After("dialog OK").LastScreen());
            var profiles = output.After("back").LastScreen();
            Assert.StartsWith("== UserProfileListView", profiles);
            Assert.DoesNotContain("Sam Field", profiles);
        }
    }
}
