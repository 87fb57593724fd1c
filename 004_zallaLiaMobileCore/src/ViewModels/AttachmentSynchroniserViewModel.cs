/*
 * Lists the records whose attachment files and markups are still missing on the device, and
 * downloads them on request. InitFromBundle reads an optional RecordID and loads the list.
 * StartSync hands every listed record to the synchroniser and subscribes to its progress and
 * finish events. The finish handler unsubscribes again, reloads the list and reports any files
 * that failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.UI;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// Downloads the attachments still missing on the device, for one record when a RecordID is
    /// passed, otherwise for every record of the project.
    /// </summary>
    public class AttachmentSynchroniserViewModel : ViewModel
    {
        private readonly IRecordService _recordService;
        private readonly IAttachmentSynchroniser _synchroniser;
        private readonly ISessionContext _session;
        private readonly IAlertDispatcher _alertDispatcher;
        /// <summary>
        /// Null means every record of the project is searched; a value limits the search to that
        /// one record.
        /// </summary>
        private int? _recordID;
        private List<RecordAttachmentSyncViewModel> _recordsToSync = new List<RecordAttachmentSyncViewModel>();
        private int _itemCount;
        private int _itemTotal;

        public AttachmentSynchroniserViewModel(IRecordService recordService, IAttachmentSynchroniser synchroniser, ISessionContext session, IAlertDispatcher alertDispatcher)
        {
            _recordService = recordService;
            _synchroniser = synchroniser;
            _session = session;
            _alertDispatcher = alertDispatcher;
        }

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);
            // A RecordID that is not numeric text makes Convert.ToInt32 throw.
            if (parameters.Data.ContainsKey(ViewModelLocator.RecordID))
                _recordID = Convert.ToInt32(parameters.Data[ViewModelLocator.RecordID]);
            RefreshData();
        }

        public List<RecordAttachmentSyncViewModel> RecordsToSync
        {
            get { return _recordsToSync; }
            private set
            {
                _recordsToSync = value;
                RaisePropertyChanged(() => RecordsToSync);
            }
        }

        public bool IsProcessing => _synchroniser.IsProcessing;

        /// <summary>
        /// Outside a download, the count adds up files and markups across all listed records. For
        /// example, one record with 3 files and 1 markup plus another with 2 files gives "6 files
        /// to download".
        /// </summary>
        public string ProgressMessage => IsProcessing ? $"Downloaded {_itemCount} of {_itemTotal} files" : $"{RecordsToSync.Sum(record => record.FilesToSync.Count() + record.MarkupsToSync.Count())} files to download";

        public ICommand StartSyncCommand => new MvxCommand(StartSync);

        public void RefreshData()
        {
            var options = new RecordSearchOptions();
            if (_recordID.HasValue)
                options.IDs = new[] { _recordID.Value };
            // RecordsToSync is replaced, not changed in place, so its setter raises the change
            // that bound views refresh from.
            RecordsToSync = _recordService.GetRecordAttachmentSyncItems(options).ToList();
            RaisePropertyChanged(() => ProgressMessage);
        }

        private void StartSync()
        {
            if (IsProcessing || !RecordsToSync.Any())
                return;
            if (!_session.HasInternetConnection || _session.WorkOffline)
            {
                _alertDispatcher.DisplayAlert("Downloading attachments needs an internet connection and the app to be online.", "Attachments");
                return;
            }

            // The handlers are attached before Start so that no progress or finish event is
            // missed.
            _synchroniser.DownloadProgress += OnDownloadProgress;
            _synchroniser.DownloadFinished += OnDownloadFinished;
            _synchroniser.EnqueueUpload(RecordsToSync.ToArray());
            _synchroniser.Start();
            RaisePropertyChanged(() => IsProcessing);
        }

        private void OnDownloadProgress(DownloadProgressEventArgs args)
        {
            _itemCount = args.ItemCount;
            _itemTotal = args.ItemTotal;
            RaisePropertyChanged(() => ProgressMessage);
        }

        private void OnDownloadFinished(DownloadFinishedEventArgs args)
        {
            // Detaching here lets a later StartSync attach the handlers again without each event
            // arriving twice.
            _synchroniser.DownloadProgress -= OnDownloadProgress;
            _synchroniser.DownloadFinished -= OnDownloadFinished;
            RaisePropertyChanged(() => IsProcessing);
            // The list is reloaded after the download, so it shows only what is still missing,
            // failed files included.
            RefreshData();
            if (args.FailedFileDownloadCount > 0)
                _alertDispatcher.DisplayAlert($"{args.FailedFileDownloadCount} files could not be downloaded.", "Attachments");
        }

        public void Close()
        {
            Close(this);
        }
    }
}
