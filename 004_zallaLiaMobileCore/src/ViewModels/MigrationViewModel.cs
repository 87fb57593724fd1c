/*
 * Runs a caller-supplied migration on a worker, at most one at a time per instance. A failure is
 * collected either from the migrator's MigrationError event or from an exception. On success it
 * logs and calls showNext. On failure it logs, re-arms the start flag and shows an alert.
 * Subclasses supply the screen name, the alert text, the migration and the navigation.
 */
using System;
using System.Threading.Tasks;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.UI;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// A wait screen that runs a database migration once, on a worker, then shows the next screen.
    /// Its view starts it on every resume; after a failure the error is shown and the next resume
    /// tries again.
    /// </summary>
    public abstract class MigrationViewModel : ViewModel
    {
        private readonly INotifyMigrationStatus _migrator;
        private readonly IAlertDispatcher _alertDispatcher;
        protected readonly IAppLoggerService AppLoggerService;
        /// <summary>
        /// Guards _started, which is read on the caller's thread and reset on the worker.
        /// </summary>
        private readonly object _lock = new object();
        private bool _started;

        protected MigrationViewModel(INotifyMigrationStatus migrator, IAlertDispatcher alertDispatcher, IAppLoggerService appLoggerService)
        {
            _migrator = migrator;
            _alertDispatcher = alertDispatcher;
            AppLoggerService = appLoggerService;
        }

        protected void RunMigrationOnce(string screen, string failureMessage, Action migrate, Action showNext)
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
                // Keeps only the last reported error; an exception thrown afterwards overwrites
                // it.
                MigrationError onError = report => error = report.Error;
                _migrator.MigrationError += onError;
                try
                {
                    migrate();
                }
                catch (Exception exception)
                {
                    error = exception.Message;
                }
                finally
                {
                    // Removed in finally, so a later attempt's events never write into this
                    // attempt's local.
                    _migrator.MigrationError -= onError;
                }

                if (error == null)
                {
                    AppLoggerService?.TrackAppEventAndLeaveBreadcrumb($"{screen} - migration complete", LoggerLevel.Info, "System");
                    showNext();
                    return;
                }

                AppLoggerService?.TrackAppError($"{screen} - migration failed: {error}", null, LoggerConstants.SystemTags, LoggerConstants.SystemBreadcrumbs);
                // Cleared only on failure, so after a success this instance never runs the
                // migration again.
                lock (_lock)
                {
                    _started = false;
                }
                _alertDispatcher.DisplayAlert($"{failureMessage}: {error}", "Database Upgrade");
            });
        }
    }
}
