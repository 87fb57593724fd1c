/*
 * Keeps a list of pending records grouped for upload and drives one upload run through the upload
 * controller, then reports the result. RefreshData builds the list: each top-level pending record
 * is paired with every association below it. StartSyncCommand hands that list to the controller
 * and sets IsProcessing. The controller's progress, finished and error events update the bound
 * properties and show alerts, and the finished and error handlers clear IsProcessing. When a
 * record ID arrives in the navigation bundle, the list narrows to that one record.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Network.Uploading;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.UI;
using MoreLinq;

#pragma warning disable 1591
namespace zallaLia.Mobile.Core.ViewModels
{
    public class SyncViewModel : MvxViewModel, IRefresh
    {
        private readonly IRecordService _recordService;
        private readonly IUploadController _uploadController;
        private readonly IAlertDispatcher _alertDispatcher;
        private readonly ISessionContext _session;
        private readonly IAppLoggerService _appLoggerService;
        private       IMvxBundle    _parameters;
        /// <summary>
        /// Zero means no filter. Any other value makes RefreshData keep only the entry whose record
        /// has this ID.
        /// </summary>
        private       int           _recordID;
        private       bool          _isProcessing;
        private       string        _recordCountMessage;
        private       int           _numberOfRecordToSync;

        public IUploadController UploadController => _uploadController;

        public ObservableCollection<KeyValuePair<RecordViewModel, List<RecordAssiciationViewModel>>> ViewModelsToSync { get; set; }

        [Obsolete("Don't use this constructor - it's just here to stop the Windows Phone designer from crying so much.", true)]
        internal SyncViewModel () {}

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);

            _parameters = parameters;

            // Convert.ToInt32 throws if the stored value is not numeric. The refresh here repeats
            // the one made in the constructor, now with the filter applied.
            if (_parameters.Data.ContainsKey(ViewModelLocator.RecordID))
            {
                _recordID = Convert.ToInt32(parameters.Data["RecordID"]);

                RefreshData();
            }
        }

        public SyncViewModel(IRecordService recordService, IUploadController uploadController, IAlertDispatcher alertDispatcher, ISessionContext session, IAppLoggerService appLoggerService)
        {
            this._recordService      = recordService;
            this._uploadController   = uploadController;
            this._alertDispatcher    = alertDispatcher;
            this._session            = session;
            this._appLoggerService   = appLoggerService;

            // Subscribed in the constructor and never removed: the controller is this view model's
            // own, so only this view model shows its results.
            this._uploadController.ErrorEncountered += ErrorEncountered;
            this._uploadController.RecordProgress   += UploadControllerOnSyncProgress;
            this._uploadController.Finished         += UploadFinished;

            this.ViewModelsToSync = new ObservableCollection<KeyValuePair<RecordViewModel, List<RecordAssiciationViewModel>>>();
            // _recordID is still zero at this point, so this first load lists every pending
            // top-level record.
            InvokeOnMainThread(() =>
                {
                    RefreshData();
                });
        }

        public void OnViewDidLoad()
        {
            this._appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Sync View - Loaded", LoggerLevel.Info, "System");
        }

        public void OnViewDidAppear()
        {
            this._appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Sync View - Show", LoggerLevel.Info, "System");
        }

        public void OnViewDidDisappear()
        {
            this._appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Sync View - Hide", LoggerLevel.Info, "System");
        }

        private void UploadControllerOnSyncProgress(object sender, UploadProgressEventArgs args)
        {
            // The property is given the processed count, not a remaining count, so bound views
            // show how many records are done so far.
            this.NumberOfRecordToSync = args.RecordsProcessed;
        }

        public void RefreshData()
        {
            ViewModelsToSync.Clear();
            // This is the flat list of pending associations for the current project. Each entry
            // links a parent record ID to a child record ID.
            var children = _recordService.GetPendingRecordAssociationViewModels(_session.CurrentProject.ID).ToList();
            // Despite the variable name, this set holds every ID that appears as a child. A record
            // in it belongs under another record's graph and gets no entry of its own.
            var parents  = children.Select(model => model.ChildRecordID).ToHashSet();
            // The foreach cast throws InvalidCastException if the service returns an item that is
            // not a DetailedRecordViewModel.
            foreach(DetailedRecordViewModel vm in _recordService.GetPendingRecordViewModels())
            {
                if(!parents.Contains(vm.ObjectID))
                {
                    // For example, with records 1, 2 and 3 and associations 1→2 and 2→3, the child
                    // set is {2, 3}. Only record 1 is listed, and its graph is [1→2, 2→3].
                    var childRecordsToSync = GetChildrenGraphForRecord(vm.ObjectID, children);
                    ViewModelsToSync.Add(new KeyValuePair<RecordViewModel, List<RecordAssiciationViewModel>>(vm, childRecordsToSync));
                }
            }
            if(_recordID != 0)
            {
                // Filtering assigns a new collection instead of removing items. The auto-property
                // raises no notification on its own, which is why the explicit
                // RaisePropertyChanged below is needed.
                ViewModelsToSync = new ObservableCollection<KeyValuePair<RecordViewModel, List<RecordAssiciationViewModel>>>(ViewModelsToSync.Where(x => x.Key.ObjectID == _recordID));
            }

            this.RecordCountMessage = String.Format("{0} RECORDS TO SYNC", ViewModelsToSync.Count);

            this.RaisePropertyChanged(() => this.ViewModelsToSync);
        }

        /// <summary>
        /// Collects the direct associations of the record first, then appends each child's own
        /// subtree in the same order. The result is the whole graph below the record as one flat
        /// list.
        /// </summary>
        private List<RecordAssiciationViewModel> GetChildrenGraphForRecord(int record, List<RecordAssiciationViewModel> children)
        {
            var result = new List<RecordAssiciationViewModel>();

            var result1 = children.Where(model => model.ParentRecordID == record).ToList();
            result.AddRange(result1);

            foreach (RecordAssiciationViewModel recordAssiciationViewModel in result1)
            {
                result.AddRange(GetChildrenGraphForRecord(recordAssiciationViewModel.ChildRecordID, children));
            }

            return result;

        }

        public ICommand StartSyncCommand
        {
            get
            {
                // The getter returns a new command each time it is read.
                return new MvxCommand(() =>
                    {
                        // This stops a second tap from queueing the same records while an upload
                        // is still running.
                        if (IsProcessing)
                        {
                            return;
                        }

                        if (!_session.HasInternetConnection)
                        {
                            _alertDispatcher.DisplayAlert("You can't sync when you're not connected to the internet - please connect and try again.");
                            return;
                        }

                        if (_session.WorkOffline)
                        {
                            _alertDispatcher.DisplayAlert("You are currently working offline, please go online to sync.");
                            return;
                        }

                        // IsProcessing is set before the upload is queued and started. It goes
                        // back to false only in UploadFinished or ErrorEncountered.
                        IsProcessing = true;
                        // Each record model becomes a dictionary key, and its association list
                        // becomes the value.
                        _uploadController.EnqueueUpload(ViewModelsToSync.ToDictionary(
                                pair => pair.Key.GetRecord(),
                                pair => pair.Value));
                        _uploadController.Start();
                    });
            }
        }

        public int NumberOfRecordToSync
        {
            get { return this._numberOfRecordToSync; }
            set
            {
                this._numberOfRecordToSync = value;
                this.RaisePropertyChanged(() => this.NumberOfRecordToSync);
            }
        }

        public bool IsProcessing
        {
            get { return _isProcessing; }
            set
            {
                _isProcessing = value;
                RaisePropertyChanged(() => IsProcessing);
            }
        }

        private void UploadFinished(object sender, UploadFinishedEventArgs uploadReport)
        {
            // Only the list refresh is sent to the main thread. The flag reset, the message
            // building and the alert run on whatever thread raised the event.
            InvokeOnMainThread(() =>
                {
                    RefreshData();
                });

            IsProcessing = false;
            // Only Success counts here. For example, 1 success gives "1 record synced
            // successfully" and 3 give "3 records …".
            var success = uploadReport.ProcessedRecords.Count(item => item?.State == Core.RemoteApi.Uploading.SyncState.Success);
            string message = $"{success} record{(success == 1 ? "" : "s")} synced successfully \n";
            // Any record not in the Success state is listed by its description, one per line,
            // below the success line.
            string records = string.Join("\n", uploadReport?.ProcessedRecords.Where(rec => rec?.State != Core.RemoteApi.Uploading.SyncState.Success).Select(record => record?.Description));
            string files = $"\n {uploadReport?.FilesUploadedCount} file{(uploadReport?.FilesUploadedCount == 1 ? "" : "s")} uploaded";

            // The last sync date is saved whenever an upload finishes, even if some records
            // failed.
            _session.SaveLastSyncDate();
            this._appLoggerService?.TrackAppEventAndLeaveBreadcrumb(new List<string>() { "Display Alert", "Sync Complete", message + records + files }, LoggerLevel.Info, "Upload Sync");
            _alertDispatcher.DisplayAlert(message + records + files, "Sync Complete");
        }

        private void ErrorEncountered(object sender, UploadErrorEventArgs args)
        {
            // Clearing the flag lets StartSyncCommand run again after a failure.
            IsProcessing = false;

            this._appLoggerService?.TrackAppError(new List<string>() { "Display Alert", args.Message }, null, LoggerConstants.SyncTags, LoggerConstants.SyncBreadcrumbs);
            _alertDispatcher.DisplayAlert(args.Message);
        }

        /// <summary>
        /// Checks the connection first and offline mode second. Only the first failing check is
        /// logged and shown, with wording that differs from the command's alerts.
        /// </summary>
        public bool CanSync()
        {
            if (!_session.HasInternetConnection)
            {
                string message = "You are not connected to the internet. Please connect to a network and try again.";

                this._appLoggerService?.TrackAppEventAndLeaveBreadcrumb(new List<string>() { "Display Alert", message }, LoggerLevel.Info, "Sync View");
                _alertDispatcher.DisplayAlert(message);
                return false;
            }
            if (_session.WorkOffline)
            {
                string message = "You are currently working offline. Please go online to continue.";

                this._appLoggerService?.TrackAppEventAndLeaveBreadcrumb(new List<string>() { "Display Alert", message }, LoggerLevel.Info, "Sync View");
                _alertDispatcher.DisplayAlert(message);
                return false;
            }
            return true;
        }
        
        public void Close()
        {
            base.Close(this);
        }

        public string RecordCountMessage
        {
            get { return this._recordCountMessage; }
            set
            {
                this._recordCountMessage = value;
                this.RaisePropertyChanged(() => this.RecordCountMessage);
            }
        }

        public bool Online
        {
            // Reads and writes the session's WorkOffline flag in inverted form, so the value is
            // shared with everything else that uses the session.
            get { return !this._session.WorkOffline; }
            set
            {
                this._session.WorkOffline = !value;
                this.RaisePropertyChanged(() => this.Online);
            }
        }
    }
}
