using System.Threading.Tasks;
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
    public class DatabaseUpgradeViewModel : ViewModel
    {
        private readonly ISystemMigrator _systemMigrator;
        private readonly IAlertDispatcher _alertDispatcher;
        private readonly IAppLoggerService _appLoggerService;
        private readonly object _lock = new object();
        private bool _started;

        public DatabaseUpgradeViewModel(ISystemMigrator systemMigrator, IAlertDispatcher alertDispatcher, IAppLoggerService appLoggerService)
        {
            _systemMigrator = systemMigrator;
            _alertDispatcher = alertDispatcher;
            _appLoggerService = appLoggerService;
        }

        public void OnViewLoaded()
        {
            lock (_lock)
            {
                if (_started)
                    return;
                _started = true;
            }

            Task.Run(() =>
            {
                string error = null;
                MigrationError onError = report => error = report.Error;
                _systemMigrator.MigrationError += onError;
                try
                {
                    _systemMigrator.RunSystemMigrations();
                    // The device token lives in the configuration database, which exists from here on.
                    Mvx.Resolve<ISessionContext>().InitializeConfigurationStore();
                }
                catch (System.Exception exception)
                {
                    error = exception.Message;
                }
                finally
                {
                    _systemMigrator.MigrationError -= onError;
                }

                if (error == null)
                {
                    _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Database Upgrade View - system migration complete", LoggerLevel.Info, "System");
                    ShowViewModel<UserProfileListViewModel>();
                    return;
                }

                _appLoggerService?.TrackAppError($"Database Upgrade View - system migration failed: {error}", null, LoggerConstants.SystemTags, LoggerConstants.SystemBreadcrumbs);
                lock (_lock)
                {
                    _started = false;
                }
                _alertDispatcher.DisplayAlert($"The database could not be upgraded: {error}", "Database Upgrade");
            });
        }

        public override void OnViewDidLoad()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Database Upgrade View - Loaded", LoggerLevel.Info, "System");
        }

        public override void OnViewDidAppear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Database Upgrade View - Show", LoggerLevel.Info, "System");
        }

        public override void OnViewDidDisappear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Database Upgrade View - Hide", LoggerLevel.Info, "System");
        }
    }
}
