using Cirrious.CrossCore;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.UI;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// First screen: sets up the configuration database and imports a legacy database, then
    /// shows the profile list. The view starts it on every resume, so it runs only once; after a
    /// failure the next resume tries again.
    /// </summary>
    public class DatabaseUpgradeViewModel : MigrationViewModel
    {
        private readonly ISystemMigrator _systemMigrator;

        public DatabaseUpgradeViewModel(ISystemMigrator systemMigrator, IAlertDispatcher alertDispatcher, IAppLoggerService appLoggerService)
            : base(systemMigrator, alertDispatcher, appLoggerService)
        {
            _systemMigrator = systemMigrator;
        }

        public void OnViewLoaded()
        {
            RunMigrationOnce("Database Upgrade View", "The database could not be upgraded", () =>
            {
                _systemMigrator.RunSystemMigrations();
                // The device token lives in the configuration database, which exists from here on.
                Mvx.Resolve<ISessionContext>().InitializeConfigurationStore();
            }, () => ShowViewModel<UserProfileListViewModel>());
        }

        public override void OnViewDidLoad()
        {
            AppLoggerService?.TrackAppEventAndLeaveBreadcrumb("Database Upgrade View - Loaded", LoggerLevel.Info, "System");
        }

        public override void OnViewDidAppear()
        {
            AppLoggerService?.TrackAppEventAndLeaveBreadcrumb("Database Upgrade View - Show", LoggerLevel.Info, "System");
        }

        public override void OnViewDidDisappear()
        {
            AppLoggerService?.TrackAppEventAndLeaveBreadcrumb("Database Upgrade View - Hide", LoggerLevel.Info, "System");
        }
    }
}
