/*
 * Asks for confirmation, then runs a full project resync on a worker and shows its progress.
 * ConfirmResync refuses while a resync is running or the session is offline, and otherwise prompts
 * the user. StartResync resolves the resynchroniser once and reuses it, attaches three handlers
 * and runs ResetSyncDeltaAndSync without awaiting it. Finish and error both pass through
 * EndResync, which detaches the handlers and clears IsProcessing. After that, success opens cache
 * construction, while failure only shows an alert and stays here.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.UI;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// Downloads the current project again from scratch, files included, after the user confirms,
    /// then rebuilds the caches. The resynchroniser is resolved only when a resync starts, since
    /// this view model is also built up front as a child of the project screen.
    /// </summary>
    public class ProjectResyncViewModel : ViewModel
    {
        private readonly ISessionContext _session;
        private readonly IAlertDispatcher _alertDispatcher;
        private readonly IAppLoggerService _appLoggerService;
        private IProjectResynchroniser _resynchroniser;
        /// <summary>
        /// Set only once the user confirms and cleared in EndResync; it is the only guard against a
        /// second concurrent resync.
        /// </summary>
        private bool _isProcessing;
        private decimal _percentageComplete;
        private string _syncStageText;

        public ProjectResyncViewModel(ISessionContext session, IAlertDispatcher alertDispatcher, IAppLoggerService appLoggerService)
        {
            _session = session;
            _alertDispatcher = alertDispatcher;
            _appLoggerService = appLoggerService;
        }

        public string ProjectName => _session.CurrentProject?.Name;

        public bool IsProcessing
        {
            get { return _isProcessing; }
            private set
            {
                _isProcessing = value;
                RaisePropertyChanged(() => IsProcessing);
            }
        }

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

        public ICommand ResyncCommand => new MvxCommand(ConfirmResync);

        private void ConfirmResync()
        {
            // IsProcessing is set only after confirmation, so this check covers a running resync,
            // not a prompt still on screen.
            if (IsProcessing)
                return;
            if (!_session.HasInternetConnection || _session.WorkOffline)
            {
                _alertDispatcher.DisplayAlert("A project resync needs an internet connection and the app to be online.", "Project Resync");
                return;
            }

            _alertDispatcher.DisplayPrompt(new Prompt
            {
                Title = "Project Resync",
                Message = $"Download {ProjectName} again, including its files? This can take a while.",
                Type = PromptType.Confirm,
                SubmittedAction = result => StartResync()
            });
        }

        private void StartResync()
        {
            IsProcessing = true;
            // Reset so a second resync does not start from the previous run's 100.
            PercentageComplete = 0;
            // Cached after the first resolve; because the same instance is reused, EndResync must
            // detach the handlers or the next start would attach them twice.
            _resynchroniser = _resynchroniser ?? Mvx.Resolve<IProjectResynchroniser>();
            _resynchroniser.Progress += OnProgress;
            _resynchroniser.Finished += OnFinished;
            _resynchroniser.ErrorEncountered += OnError;
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Project Resync View - resync started for project {_session.CurrentProject?.ProjectID}", LoggerLevel.Info, "Download Sync");
            // Not awaited; completion and failure arrive only through the Finished and
            // ErrorEncountered events.
            Task.Run(() => _resynchroniser.ResetSyncDeltaAndSync());
        }

        private void OnProgress(object sender, SyncProgressEventArgs args)
        {
            SyncStageText = args.SyncStageText;
            // Caps the bar at 100; for example a reported 101 shows as 100.
            PercentageComplete = Math.Min(args.PercentComplete, 100m);
        }

        private void OnFinished(object sender, SyncFinishedEventArgs args)
        {
            EndResync();
            // Set after EndResync, so the bar reads full even if the last progress event reported
            // less.
            PercentageComplete = 100m;
            ShowViewModel<CacheConstructionViewModel>();
        }

        private void OnError(object sender, SyncErrorEventArgs args)
        {
            EndResync();
            // IsProcessing is already cleared, so the user can confirm a new resync from this same
            // screen.
            _alertDispatcher.DisplayAlert($"The project could not be resynchronised: {args.Message}", "Project Resync");
        }

        private void EndResync()
        {
            _resynchroniser.Progress -= OnProgress;
            _resynchroniser.Finished -= OnFinished;
            _resynchroniser.ErrorEncountered -= OnError;
            IsProcessing = false;
        }

        public void Close()
        {
            Close(this);
        }
    }
}
