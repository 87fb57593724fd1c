/*
 * Shows a loading screen while it brings the current project's caches up to date, then moves on to
 * the project view. OnViewLoaded runs three rebuilds in a fixed order: the record cache, the
 * option group cache, and finally the option group view-model cache, which is built from the
 * option groups just loaded. Each rebuild blocks the caller until it finishes. Between steps it
 * refreshes LoadingMsg. The view lifecycle hooks only log events, and only when a logger was
 * supplied.
 */
using System.Threading.Tasks;
using zallaLia.Mobile.Core.Caching;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;

namespace zallaLia.Mobile.Core.ViewModels
{
    public class CacheConstructionViewModel : ViewModel
    {
        private readonly IRecordCache _recordCache;
        private readonly IOptionGroupCacheService _optionGroupCache;
        private readonly IOptionGroupViewModelCacheService _optionGroupViewModelCache;
        private readonly ISessionContext _sessionContext;
        private readonly IAppLoggerService _appLoggerService;


        public string LoadingMsg { get; set; }

        public CacheConstructionViewModel(
            IRecordCache recordCache,
            IOptionGroupViewModelCacheService optionGroupViewModelCache,
            IOptionGroupCacheService optionGroupCache,
            ISessionContext sessionContext,
            IAppLoggerService appLoggerService)
        {
            _recordCache = recordCache;
            _optionGroupViewModelCache = optionGroupViewModelCache;
            _optionGroupCache = optionGroupCache;
            _sessionContext = sessionContext;
            _appLoggerService = appLoggerService;

            // At 0 the message is set without a change notification. Session.CurrentProject must
            // already be set when the constructor runs.
            _updateLoadingMsg(0);
        }

        public void OnViewLoaded()
        {
            // The logic below ensures the records for this project are loaded into cache.

            var project = _sessionContext.CurrentProject;
            var recordCacheInfo = _recordCache.GetRecordCacheInfo(project.ProjectID);

            // The record cache is rebuilt only when it has not been loaded, has no entry for this
            // project, or its SyncDelta differs from the project's. The option caches below are
            // always rebuilt.
            if (!_recordCache.IsLoaded || recordCacheInfo == null || recordCacheInfo.SyncDelta != project.SyncDelta)
            {
                _updateLoadingMsg(10);
                // Runs on a thread-pool thread, but GetAwaiter().GetResult() blocks this thread
                // until the rebuild ends and rethrows any exception it raised.
                Task.Run(() => _recordCache.RebuildCache()).GetAwaiter().GetResult();
            }

            _updateLoadingMsg(33);
            Task.Run(() => _optionGroupCache.RebuildCache()).GetAwaiter().GetResult();

            _updateLoadingMsg(66);
            Task.Run(() =>
            {
                // This needs the option group rebuild above to have finished, because the
                // view-model cache is built from its contents.
                var optionGroups = _optionGroupCache.GetAll();
                _optionGroupViewModelCache.RebuildCache(optionGroups);
            }).GetAwaiter().GetResult();

            _updateLoadingMsg(100);
            // Navigation is scheduled about 100 ms later in a continuation, so OnViewLoaded
            // returns before ProjectViewModel is shown.
            Task
                .Delay(100)
                .ContinueWith(t => ShowViewModel<ProjectViewModel>());
        }

        public override void OnViewDidLoad()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Cache Construction View - Loaded", LoggerLevel.Info, "System");
        }

        public override void OnViewDidAppear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Cache Construction View - Show", LoggerLevel.Info, "System");
        }

        public override void OnViewDidDisappear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Cache Construction View - Hide", LoggerLevel.Info, "System");
        }

        /// <summary>
        /// The percentage only decides whether listeners are notified: any value above zero raises
        /// PropertyChanged. It never appears in the text, which is always built from the current
        /// project's name.
        /// </summary>
        private void _updateLoadingMsg(int percentage)
        {
            LoadingMsg = $"Loading {_sessionContext.CurrentProject.Name} - Please wait";
            if (percentage > 0)
                RaisePropertyChanged(() => LoadingMsg);
        }
    }
}
