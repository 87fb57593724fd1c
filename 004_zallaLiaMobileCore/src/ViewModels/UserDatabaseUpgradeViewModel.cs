using System.Threading.Tasks;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Connections;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.UI;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// Shown after the PIN is accepted: brings the signed-in profile's database schema up to date,
    /// then shows the project list. The view calls it on every resume, so once it has run it does
    /// nothing; after a failure the next resume tries again.
    /// </summary>
    public class UserDatabaseUpgradeViewModel : ViewModel
    {
        private readonly IUserDatabaseManager _databaseManager;
        private readonly IAlertDispatcher _alertDispatcher;
        private readonly IAppLoggerService _appLoggerService;
        private readonly object _lock = new object();
        private bool _started;

        public UserDatabaseUpgradeViewModel(IUserDatabaseManager databaseManager, IAlertDispatcher alertDispatcher, IAppLoggerService appLoggerService)
        {
            _databaseManager = databaseManager;
            _alertDispatcher = alertDispatcher;
            _appLoggerService = appLoggerService;
        }

        public void MigrateUserDatabaseIfRequired()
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
                _databaseManager.MigrationError += onError;
                try
                {
                    _databaseManager.MigrateUserDatabaseIfRequired();
                }
                catch (System.Exception exception)
                {
                    error = exception.Message;
                }
                finally
                {
                    _databaseManager.MigrationError -= onError;
                }

                if (error == null)
                {
                    _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("User Database Upgrade View - migration complete", LoggerLevel.Info, "System");
                    ShowViewModel<ProjectListViewModel>();
                    return;
                }

                _appLoggerService?.TrackAppError($"User Database Upgrade View - migration failed: {error}", null, LoggerConstants.SystemTags, LoggerConstants.SystemBreadcrumbs);
                lock (_lock)
                {
                    _started = false;
                }
                _alertDispatcher.DisplayAlert($"The profile database could not be upgraded: {error}", "Database Upgrade");
            });
        }
    }
}
