/*
 * Checks that the sync screen refuses an upload in two cases, with the network down and with the
 * app set to work offline, and that a sync to a stopped server reports the server's error. A saved
 * inspection is created first and stays counted as waiting to sync after the failure. The two
 * refusals are read from alerts at once; the failed sync is awaited by watching the alert count
 * grow.
 */
using System;
using System.Linq;
using Xunit;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Tests.Core.Records
{
    /// <summary>Job 13: an upload refused offline or without a connection, and one the server does not take.</summary>
    [Collection("Mvx")]
    public class UploadTests : IDisposable
    {
        /// <summary>
        /// A new harness for each test, disposed with the test instance.
        /// </summary>
        private readonly AppHarness _app = new AppHarness();

        public void Dispose() => _app.Dispose();

        /// <summary>A new inspection, filled in as the option popups do it and saved (not uploaded).</summary>
        private void NewInspection(ProjectViewModel home)
        {
            home.NewRecordViewModel.Workflows.Single(item => item.Name == "Inspection").ItemTappedCommand.Execute(null);
            // Tapping the workflow shows its form, and the form must be the last view model shown.
            var form = Assert.IsType<FormViewModel>(_app.Shown.Last());
            // ToDictionary throws on a duplicate field name, so the field names in the form must
            // be unique.
            var fields = form.Sections.SelectMany(section => section.Fields).ToDictionary(field => field.Name);
            fields["Inspection date"].DateTimeValue = DateTime.Today.AddDays(2);
            // Each option is chosen by its description; a description that matches nothing passes
            // an empty selection.
            foreach (var (name, option) in new[] { ("Location", "Level 2 - Bedroom"), ("Inspector", "Sam Field"), ("Result", "Fail") })
                fields[name].SetSelectedOptionGroupValues(fields[name].AvailableOptionValues.Where(value => value.Description == option).ToArray());
            fields["Notes"].StringValue = "Door frame binds";
            form.SubmitForm.Execute(null);
            // An empty validation result means the form was accepted and saved.
            Assert.Empty(form.ValidationResult);
        }

        [Fact]
        public void UploadIsRefusedOfflineOrWithoutAConnectionAndAFailedOneKeepsTheRecordWaiting()
        {
            var home = _app.OpenProject();
            NewInspection(home);
            var sync = home.SyncViewModel;
            // Refreshed so the sync view counts the record just saved.
            sync.RefreshData();

            _app.NetworkUp = false;
            sync.StartSyncCommand.Execute(null);
            Assert.Equal("You can't sync when you're not connected to the internet - please connect and try again.", _app.Alerts.Last());
            // The network is restored before Online is set to false, so the second alert comes
            // from the offline check alone.
            _app.NetworkUp = true;
            sync.Online = false;
            sync.StartSyncCommand.Execute(null);
            Assert.Equal("You are currently working offline, please go online to sync.", _app.Alerts.Last());
            Assert.False(sync.IsProcessing);

            // Online, but the server is gone: its error is shown and the record still waits.
            sync.Online = true;
            _app.StopServer();
            // The current count is taken first, so the wait ends on a new alert and not on one
            // already raised.
            var alerts = _app.Alerts.Count;
            sync.StartSyncCommand.Execute(null);
            _app.WaitUntil(() => _app.Alerts.Count > alerts);
            Assert.Contains("refused", _app.Alerts.Last());
            sync.RefreshData();
            // After a refresh, the record is still counted as waiting, and processing has ended.
            Assert.Equal(("1 RECORDS TO SYNC", false), (sync.RecordCountMessage, sync.IsProcessing));
        }
    }
}
