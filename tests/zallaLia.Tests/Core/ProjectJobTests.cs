using System;
using System.Linq;
using Xunit;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Tests.Core
{
    /// <summary>Jobs 5-7 from the app's start, against the sync server: an initial sync that fails.</summary>
    [Collection("Mvx")]
    public class ProjectJobTests : IDisposable
    {
        private readonly AppHarness _app = new AppHarness();

        public void Dispose() => _app.Dispose();

        [Fact]
        public void AFailedInitialSyncOffersARetryOrTheProjectList()
        {
            _app.StartToProfileList();
            _app.AddProfile();
            var projects = _app.SignIn();
            _app.StopServer();
            projects.SelectProjectCommand.Execute(projects.Projects.Single());

            _app.Answer(cancel: true);
            _app.WaitFor<InitialSyncViewModel>().OnViewLoaded();
            _app.WaitUntil(() => _app.Shown.OfType<ProjectListViewModel>().Count() == 2);

            var prompt = Assert.Single(_app.Prompts, p => p.SubmitActionButtonText == "Retry");
            Assert.StartsWith("The project could not be synchronised: ", prompt.Message);
            Assert.Contains(_app.Shown.OfType<InitialSyncViewModel>().Single(), _app.Closed);
            // The project list shown again keeps the stored projects when the server can't be reached.
            _app.WaitUntil(() => _app.Alerts.Any());
            Assert.Equal("The project list could not be refreshed from the server.", Assert.Single(_app.Alerts));
            Assert.Single(_app.WaitFor<ProjectListViewModel>().Projects);
        }
    }
}
