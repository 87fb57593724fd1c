/*
 * Downloads the attachments of queued records in batches. EnqueueUpload adds records under a lock.
 * Start takes everything queued, flattens each record's files and markups into one list, resets
 * the counters, and hands the list to the downloader, telling it to stop once drained. The
 * downloader's Downloaded and Exception events advance the counters and raise progress. Its
 * Stopped event runs Finish, which clears the downloader's finished files, reprocesses the batch's
 * records into the cache and raises DownloadFinished. IsProcessing stays true from Start until
 * Finish, so batches do not overlap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using zallaLia.Mobile.Core.Caching;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    /// <summary>
    /// Downloads the missing files and markups of queued records through its own attachment
    /// downloader, counting each file done or failed. When the queue is drained or stopped, the
    /// downloaded files are marked in the database and the records are processed into the cache.
    /// </summary>
    public class AttachmentSynchroniser : IAttachmentSynchroniser
    {
        private readonly IAttachmentDownloader _downloader;
        private readonly IRecordCache _recordCache;
        private readonly IRepository<Record> _recordRepo;
        private readonly IAppLoggerService _appLoggerService;
        private readonly object _lock = new object();
        private readonly List<RecordAttachmentSyncViewModel> _queue = new List<RecordAttachmentSyncViewModel>();
        /// <summary>
        /// Replaced at each Start and read by Finish; it names the records whose cache entries are
        /// rebuilt after the batch.
        /// </summary>
        private List<int> _recordIDs = new List<int>();
        private bool _isProcessing;
        private int _itemTotal;
        private int _itemCount;
        private int _failedCount;

        public event DownloadFinishedEvent DownloadFinished;
        public event DownloadProgressEvent DownloadProgress;
        public event PropertyChangedEventHandler PropertyChanged;

        public AttachmentSynchroniser(IAttachmentDownloader downloader, IRecordCache recordCache, IRepository<Record> recordRepo, IAppLoggerService appLoggerService)
        {
            _downloader = downloader;
            _recordCache = recordCache;
            _recordRepo = recordRepo;
            _appLoggerService = appLoggerService;

            // The handlers are attached once for the life of this instance and serve every batch.
            // An Exception is logged and then counted as a failed item.
            _downloader.DownloadRecordFiles = true;
            _downloader.Downloaded += (sender, args) => CountItem(false);
            _downloader.Exception += (sender, args) =>
            {
                _appLoggerService?.TrackAppError(args.Exception, null, LoggerConstants.SyncTags, LoggerConstants.SyncBreadcrumbs);
                CountItem(true);
            };
            _downloader.Stopped += (sender, args) => Finish();
        }

        public bool IsProcessing
        {
            get { return _isProcessing; }
            private set
            {
                _isProcessing = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsProcessing)));
            }
        }

        public void EnqueueUpload(params RecordAttachmentSyncViewModel[] records)
        {
            lock (_lock)
            {
                _queue.AddRange(records);
            }
        }

        /// <summary>
        /// Does nothing while a run is going or when nothing is queued.
        /// </summary>
        public void Start()
        {
            List<IFileAttachment> attachments;
            lock (_lock)
            {
                // Checking IsProcessing and emptying the queue inside the same lock keeps two
                // callers from starting the same records twice.
                if (IsProcessing || !_queue.Any())
                    return;
                // Files are cast to IFileAttachment so they can join the markups in one list. A
                // record with two files and one markup adds three to the total.
                attachments = _queue.SelectMany(record => record.FilesToSync.Cast<IFileAttachment>().Concat(record.MarkupsToSync)).ToList();
                // Distinct keeps a record that was queued twice from being processed twice in
                // Finish.
                _recordIDs = _queue.Select(record => record.ID).Distinct().ToList();
                _queue.Clear();
                _itemTotal = attachments.Count;
                _itemCount = 0;
                _failedCount = 0;
                IsProcessing = true;
            }

            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Attachment Synchroniser - downloading {_itemTotal} files for {_recordIDs.Count} records.", LoggerLevel.Info, "Attachment Sync");
            // Progress is reported at zero before anything is enqueued, so listeners learn the
            // total first.
            DownloadProgress?.Invoke(new DownloadProgressEventArgs { DownloadStarted = true, ItemTotal = _itemTotal, ItemCount = 0 });
            foreach (var attachment in attachments)
                _downloader.Enqueue(attachment);
            _downloader.Start();
            // StopWhenReady comes after Start so the downloader drains the enqueued items and then
            // raises Stopped, which is what ends the batch.
            _downloader.StopWhenReady();
        }

        public void ForceStop()
        {
            _downloader.ForceStop();
        }

        private void CountItem(bool failed)
        {
            lock (_lock)
            {
                // Successes and failures both advance _itemCount, so ItemCount reaches ItemTotal
                // once every item has been reported either way.
                _itemCount++;
                if (failed)
                    _failedCount++;
            }
            DownloadProgress?.Invoke(new DownloadProgressEventArgs { DownloadStarted = true, ItemTotal = _itemTotal, ItemCount = _itemCount });
        }

        private void Finish()
        {
            try
            {
                _downloader.ClearDownloadedFiles();
                // Records for which Get returns null are skipped.
                foreach (var record in _recordIDs.Select(id => _recordRepo.Get(id)).Where(record => record != null))
                    _recordCache.ProcessRecord(record);
            }
            catch (Exception exception)
            {
                _appLoggerService?.TrackAppError(exception, null, LoggerConstants.SyncTags, LoggerConstants.SyncBreadcrumbs);
            }
            finally
            {
                IsProcessing = false;
                // Items never reported also count as failed. With 10 items, 7 reported and 2 of
                // those failed, FailedFileDownloadCount is 2 + 10 - 7 = 5. Because this runs in
                // finally, a cache error still clears IsProcessing and raises the event.
                DownloadFinished?.Invoke(new DownloadFinishedEventArgs { FailedFileDownloadCount = _failedCount + _itemTotal - _itemCount });
            }
        }
    }
}
