using System;
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Newtonsoft.Json.Linq;
using Xunit;
using zallaLia.Mobile.Core.Caching;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Tests.Core
{
    /// <summary>Jobs 5-7 from the app's start, against the sync server: the project list, the initial sync, the project home.</summary>
    [Collection("Mvx")]
    public class ProjectJobTests : IDisposable
    {
        private readonly AppHarness _app = new AppHarness();

        public void Dispose() => _app.Dispose();

        [Fact]
        public void InitialSyncFillsTheProjectFromTheServerThenOpensTheProjectHome()
        {
            _app.OpenProject();

            Assert.Equal(new[] { typeof(ProjectListViewModel), typeof(InitialSyncViewModel), typeof(CacheConstructionViewModel), typeof(ProjectViewModel) },
                _app.Shown.Skip(4).Select(vm => vm.GetType()));
            Assert.Equal(100m, _app.WaitFor<InitialSyncViewModel>().PercentageComplete);
            Assert.Empty(_app.Alerts);

            // The server's project: every object (one transaction each, in order); the user's role sees every record.
            var objects = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))["Projects"][0]["Objects"];
            int Count(string type) => objects.Count(o => (string)o["T"] == type);
            var session = Mvx.Resolve<ISessionContext>();
            Assert.Equal(objects.Count(), session.CurrentProject.SyncDelta);
            Assert.Equal("sam.field@example.com", session.CurrentUser.EmailAddress);
            var database = Mvx.Resolve<IDataContext>().UserDatabaseConnection;
            foreach (var (table, visible) in new[] { ("Record", "UserRecord"), ("RecordDefinition", "UserRecordDefinition"), ("Plan", "PlanUser") })
            {
                Assert.Equal(Count(table), database.ExecuteScalar<int>($"SELECT COUNT(*) FROM {table}"));
                Assert.Equal(Count(table), database.ExecuteScalar<int>($"SELECT COUNT(*) FROM {visible}"));
            }

            // The plans' tile files, as the server holds them.
            var plans = Mvx.Resolve<IRepository<Plan>>().All.ToList();
            Assert.Equal(Count("Plan"), plans.Count);
            foreach (var plan in plans)
                Assert.Equal(File.ReadAllBytes(Path.Combine(_app.Folder, "server", "files", plan.StorageKey)), File.ReadAllBytes(Path.Combine(MvxFileStore.BasePath, plan.StorageKey)));
            Assert.True(Mvx.Resolve<IRecordCache>().IsLoaded);
        }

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
