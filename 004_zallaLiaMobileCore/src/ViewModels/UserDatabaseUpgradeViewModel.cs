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
    public class UserDatabaseUpgradeViewModel : MigrationViewModel
    {
        private readonly IUserDatabaseManager _databaseManager;

        public UserDatabaseUpgradeViewModel(IUserDatabaseManager databaseManager, IAlertDispatcher alertDispatcher, IAppLoggerService appLoggerService)
            : base(databaseManager, alertDispatcher, appLoggerService)
        {
            _databaseManager = databaseManager;
        }

        public void MigrateUserDatabaseIfRequired()
        {
            RunMigrationOnce("User Database Upgrade View", "The profile database could not be upgraded",
                _databaseManager.MigrateUserDatabaseIfRequired, () => ShowViewModel<ProjectListViewModel>());
        }
    }
}
