/*
 * Runs a project's first download on a worker and mirrors its progress into bound properties.
 * OnViewLoaded resolves the sync controller, attaches four handlers and starts it. Progress and
 * AccuracyLost events update the bound values. Finished and ErrorEncountered both go through
 * EndSync, which detaches the handlers, clears the start flag and raises SyncFinished before
 * navigating or prompting. The Retry button of the error prompt calls OnViewLoaded again, so an
 * attempt can repeat on the same instance.
 */
using System;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.UI;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// First download of the chosen project: runs the sync controller, reports its progress, and
    /// when it has finished opens the cache construction screen. A failed sync can be retried or
    /// abandoned for the project list.
    /// </summary>
    public class InitialSyncViewModel : ViewModel
    {
        private readonly ISessionContext _session;
        private readonly IAlertDispatcher _alertDispatcher;
        private readonly IAppLoggerService _appLoggerService;
        private ISyncController _syncController;
        private decimal _percentageComplete;
        private string _syncStageText;
        /// <summary>
        /// Only ever set to true here; nothing in this class clears it, so once raised it stays set
        /// across a retry.
        /// </summary>
        private bool _accuracyLostDetecte;
        /// <summary>
        /// Guards OnViewLoaded against starting a second sync while one is running; EndSync clears
        /// it so a retry can pass the guard.
        /// </summary>
        private bool _started;

        public InitialSyncViewModel(ISessionContext session, IAlertDispatcher alertDispatcher, IAppLoggerService appLoggerService)
        {
            _session = session;
            _alertDispatcher = alertDispatcher;
            _appLoggerService = appLoggerService;
        }

        /// <summary>
        /// Raised when the sync has ended, successfully or not.
        /// </summary>
        public event NotificationEvent SyncFinished;

        public string ProjectName => _session.CurrentProject?.Name;

        public decimal PercentageComplete
        {
            get { return _percentageComplete; }
            private set
            {
                _percentageComplete = value;
                RaisePropertyChanged(() => PercentageComplete);
            }
        }

        public string SyncStageText
        {
            get { return _syncStageText; }
            private set
            {
                _syncStageText = value;
                RaisePropertyChanged(() => SyncStageText);
            }
        }

        /// <summary>
        /// Set once the server turned out to hold more changes than it announced; the view
        /// watches for this property name.
        /// </summary>
        public bool AccuracyLostDetecte
        {
            get { return _accuracyLostDetecte; }
            private set
            {
                _accuracyLostDetecte = value;
                RaisePropertyChanged(() => AccuracyLostDetecte);
            }
        }

        /// <summary>
        /// The controller is resolved here rather than in the constructor, because the view
        /// chooses the thread queue in between. Runs once per sync attempt.
        /// </summary>
        public void OnViewLoaded()
        {
            if (_started)
                return;
            _started = true;

            // Resolved on every attempt, so a retry subscribes to whatever instance the container
            // returns at that time.
            _syncController = Mvx.Resolve<ISyncController>();
            _syncController.Progress += OnProgress;
            _syncController.Finished += OnFinished;
            _syncController.ErrorEncountered += OnError;
            _syncController.AccuracyLost += OnAccuracyLost;

            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Initial Sync View - sync started for project {_session.CurrentProject?.ProjectID}", LoggerLevel.Info, "Download Sync");
            // The task is not awaited, so the outcome reaches this view model only through the
            // subscribed events.
            Task.Run(() => _syncController.Start());
        }

        private void OnProgress(object sender, SyncProgressEventArgs args)
        {
            SyncStageText = args.SyncStageText;
            // Caps the bar at 100, so a reported 104.5 shows as 100; values below 0 pass through
            // unchanged.
            PercentageComplete = Math.Min(args.PercentComplete, 100m);
        }

        private void OnAccuracyLost(object sender, EventArgs args)
        {
            AccuracyLostDetecte = true;
        }

        private void OnFinished(object sender, SyncFinishedEventArgs args)
        {
            // Detaching first means no later event from this controller reaches this screen; the
            // bar is then forced to 100 even if the last progress event reported less.
            EndSync();
            PercentageComplete = 100m;
            ShowViewModel<CacheConstructionViewModel>();
        }

        private void OnError(object sender, SyncErrorEventArgs args)
        {
            EndSync();
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Initial Sync View - sync failed: {args.Message}", LoggerLevel.Error, "Download Sync");
            // EndSync has already cleared _started by now, so Retry's call to OnViewLoaded passes
            // its guard and starts a new attempt.
            _alertDispatcher.DisplayPrompt(new Prompt
            {
                Title = "Sync Data",
                Message = $"The project could not be synchronised: {args.Message}",
                Type = PromptType.Confirm,
                SubmitActionButtonText = "Retry",
                SubmittedAction = result => OnViewLoaded(),
                CancelActionButtonText = "Cancel",
                CancelledAction = result =>
                {
                    // Cancel goes back to the project list and closes this screen instead of
                    // retrying.
                    ShowViewModel<ProjectListViewModel>();
                    Close(this);
                }
            });
        }

        private void EndSync()
        {
            // Without detaching, a retry that gets the same controller instance would attach every
            // handler a second time, and each event would then be handled twice.
            _syncController.Progress -= OnProgress;
            _syncController.Finished -= OnFinished;
            _syncController.ErrorEncountered -= OnError;
            _syncController.AccuracyLost -= OnAccuracyLost;
            _started = false;
            // Raised on success and on failure alike, after the handlers are gone.
            SyncFinished?.Invoke();
        }

        public override void OnViewDidLoad()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Initial Sync View - Loaded", LoggerLevel.Info, "System");
        }

        public override void OnViewDidAppear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Initial Sync View - Show", LoggerLevel.Info, "System");
        }

        public override void OnViewDidDisappear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Initial Sync View - Hide", LoggerLevel.Info, "System");
        }
    }
}
