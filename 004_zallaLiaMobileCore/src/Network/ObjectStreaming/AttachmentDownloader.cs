/*
 * Downloads file attachments on a background thread queue and records which ones are now on disk.
 * Enqueue either skips an attachment straight away or schedules work that fetches the file and any
 * thumbnails, with retries. Each file is streamed into a temporary folder and then moved into
 * place, and progress and completion events are raised along the way. Attachments that end up on
 * disk are collected in a shared list. ClearDownloadedFiles marks that list as downloaded in the
 * attachment repository and then empties it. The queue's Stopped and Exception events are
 * re-raised with the downloader as sender.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Cirrious.MvvmCross.Plugins.File;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Threading;
using Gravity.DomainEvents;
using zallaLia.Mobile.Core.DomainEvents.FileSystem;
using zallaLia.Mobile.Core.Services.Logging;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class AttachmentDownloader : IAttachmentDownloader
    {
        public event ThreadQueueStoppedEvent Stopped;
        public event ThreadQueueException Exception;
        public event AttachmentDownloaderProgress DownloadProgress;
        public event AttachmentDownloaded Downloaded;
        public event DatabaseWriteException DatabaseWriteException;

        public bool DownloadRecordFiles { get; set; }
        public bool ResyncRecordFiles { get; set; }
        public bool ChangeStatusForAllUsers { get; set; }
        public bool ForceDownload { get; set; }
        public bool ErrorState { get; set; }

        private readonly IThreadQueue _threadQueue;
        private readonly IMvxFileStore _fileStore;
        private readonly IFileDownloader _fileDownloader;
        private readonly IAttachmentRepository _attachmentRepo;
        private readonly IEventDispatcher _eventDispatcher;
        private readonly IAppLoggerService _appLoggerService;
        /// <summary>
        /// Attachments now known to be on disk; they build up across Enqueue calls until
        /// ClearDownloadedFiles marks them in the database and empties the list.
        /// </summary>
        private readonly List<IFileAttachment> _downloadedFiles = new List<IFileAttachment>();

        private const int ChunkSize = 4096;
        /// <summary>
        /// Total attempts per URL, counting the first one, not extra retries after it.
        /// </summary>
        private const int RetryCount = 3;
        /// <summary>
        /// Every write goes here first and is then moved to its storage key, so a part-written file
        /// never sits at the final key.
        /// </summary>
        private const string TemporaryDirectory = "AttachmentDownloadTemp";

        public AttachmentDownloader(IThreadQueue threadQueue, IMvxFileStore fileStore, IFileDownloader fileDownloader,
            IAttachmentRepository attachmentRepo, IEventDispatcher eventDispatcher, IAppLoggerService appLoggerService)
        {
            _threadQueue = threadQueue;
            _fileStore = fileStore;
            _fileDownloader = fileDownloader;
            _attachmentRepo = attachmentRepo;
            _eventDispatcher = eventDispatcher;
            _appLoggerService = appLoggerService;

            // The folder must exist before WriteStreamToStorageKey writes temporary files into it.
            _fileStore.EnsureFolderExists(TemporaryDirectory);

            // Handlers are re-raised with this downloader as sender, so subscribers see the
            // downloader rather than the queue.
            this._threadQueue.Stopped += (sender, args) =>
            {
                if (this.Stopped != null) this.Stopped(this, args);
            };

            this._threadQueue.Exception += (sender, args) =>
            {
                if (this.Exception != null) this.Exception(this, args);
            };
        }

        public void Start()
        {
            // Clearing ErrorState here lets work queued after a restart run again, because queued
            // actions skip themselves while it is true.
            ErrorState = false;
            _threadQueue.Start();
        }

        public void Enqueue(IFileAttachment attachment)
        {
            // When record files are not being downloaded, or a resync is set, RecordFile and
            // MarkupFile attachments are never queued. One already on disk is still added to the
            // list so it gets marked as downloaded. For example, DownloadRecordFiles true with
            // ResyncRecordFiles false lets them through to the queue.
            if (!DownloadRecordFiles || ResyncRecordFiles)
            {
                if (attachment is RecordFile || attachment is MarkupFile)
                {
                    if (_fileStore.Exists(attachment.StorageKey))
                    {
                        _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Attachment Downloader - file already exists (no policy exists to remove/update)\r\nPossibly record was created on this device and then synced.\r\nThe database entries would have been deleted but the file would have persisted on the file system.", LoggerLevel.Warn, "Download Sync");
                        _downloadedFiles.Add(attachment);
                    }
                    return;
                }
            }
            
            // The action runs later on the queue's thread, so ErrorState and ForceDownload are
            // read when it runs, not when it is enqueued.
            _threadQueue.Enqueue(() =>
            {
                if (!ErrorState)
                {
                    try
                    {
                        var attachmentType = attachment.GetType();

                        // An existing file counts as downloaded and raises Downloaded without any
                        // network call, unless ForceDownload is set.
                        if (_fileStore.Exists(attachment.StorageKey) && !ForceDownload)
                        {
                            _downloadedFiles.Add(attachment);
                            DownloadComplete(attachment.StorageKey, attachmentType);
                            return;
                        }

                        using (var stream = TryGetAttachmentStream(attachment.Url))
                        {
                            WriteStreamToStorageKey(stream, attachment.StorageKey, attachmentType, attachment.FileSize);
                        }

                        // Thumbnails are saved under the main storage key with a prefix added, so
                        // each one gets its own file next to the attachment.
                        if (attachment.ThumbnailUrl != null)
                        {
                            using (var stream = TryGetAttachmentStream(attachment.ThumbnailUrl))
                            {
                                var storageKey = $"{RecordFile.ThumbnailUrlPrefix}{attachment.StorageKey}";
                                WriteStreamToStorageKey(stream, storageKey, attachmentType, attachment.FileSize);
                            }
                        }

                        if (attachment.LargeThumbnailUrl != null)
                        {
                            using (var stream = TryGetAttachmentStream(attachment.LargeThumbnailUrl))
                            {
                                var storageKey = $"{RecordFile.LargeThumbnailUrlPrefix}{attachment.StorageKey}";
                                WriteStreamToStorageKey(stream, storageKey, attachmentType, attachment.FileSize);
                            }
                        }

                        // The attachment is added to the list only after the main file and every
                        // thumbnail have been written. A failure in any of them leaves it out, so
                        // it is not marked as downloaded.
                        DownloadComplete(attachment.StorageKey, attachmentType);
                        _downloadedFiles.Add(attachment);
                    }
                    catch (Exception ex)
                    {
                        // A failure is reported through the Exception event and does not stop the
                        // queue. If nobody has subscribed, the error is dropped without notice.
                        if (Exception != null) Exception(this, new ThreadQueueExceptionArgs(ex, _threadQueue));
                    }
                }
                else
                {
                    _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Attachment Downloader - thread queue is in error state, ignoring further attachment downloads", LoggerLevel.Warn, "Download Sync");
                }
            });
        }

        /// <summary>
        /// Tries GetResponseStream up to RetryCount times in a row, with no pause between tries.
        /// The first two exceptions are ignored. The third is logged and rethrown as a WebException
        /// that wraps it. The loop ends as soon as a non-null stream comes back.
        /// </summary>
        private Stream TryGetAttachmentStream(string url)
        {
            Stream stream = null;
            var count = 0;

            while (stream == null)
            {
                count++;
                try
                {
                    stream = _fileDownloader.GetResponseStream(url);
                }
                catch (Exception ex)
                {
                    if (count >= RetryCount)
                    {
                        var message = $"Attachment Downloader - failed to download {url} {RetryCount} times - {ex.Message}.";

                        _appLoggerService?.TrackAppError(message, null, LoggerConstants.SyncTags, LoggerConstants.SyncBreadcrumbs);

                        throw new WebException(message, ex);
                    }
                }
            }

            return stream;
        }

        private void WriteStreamToStorageKey(Stream stream, string storageKey, Type attachmentType, long bytesTotal)
        {
            // Declared outside the lambda so the catch block can log it. It holds the size of the
            // last chunk read, not a running total.
            int bytesRead = 0;
            var tempFileName = _fileStore.PathCombine(TemporaryDirectory, storageKey);

            var logMessages = new List<string>
            {
                $"Attachment Downloader - Temp File Name: {tempFileName} Storage Key: {storageKey} Type: {attachmentType?.Name}"
            };

            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(logMessages, LoggerLevel.Info, "System");

            try
            {
                _fileStore.WriteFile(tempFileName, (fileStream) =>
                {
                    var buffer = new byte[ChunkSize];

                    do
                    {
                        // The loop ends only after a read returns 0, so that last pass writes
                        // nothing and still raises a progress event of 0 bytes.
                        bytesRead = stream.Read(buffer, 0, ChunkSize);
                        fileStream.Write(buffer, 0, bytesRead);
                        UpdateDownloadProgress(bytesRead, bytesTotal, storageKey, attachmentType);
                    }
                    while (bytesRead != 0);
                });

                // The file is moved over any existing file at the storage key (overwrite is true),
                // and FileWritten is raised only after the move.
                _fileStore.TryMove(tempFileName, storageKey, true);

                _eventDispatcher.Raise(new FileWritten { StorageKey = storageKey });
            }
            catch (Exception ex)
            {
                // bytesTotal is the size the caller expects, so comparing it with the last chunk
                // size helps tell a short stream from a failure partway through.
                logMessages.Add($"Attachment storage failed - " +
                $"Bytes Read: {bytesRead}, " +
                $"Bytes Total: {bytesTotal} " +
                $"Chunk Size: {ChunkSize}");

                logMessages.Add(ex.Message);

                _appLoggerService?.TrackAppError(logMessages, null, LoggerConstants.SyncTags, LoggerConstants.SyncBreadcrumbs);

                throw ex;
            }
        }

        /// <summary>
        /// Each event reports one chunk, not a cumulative count, so subscribers have to add them
        /// up. A 10000-byte file gives 4096, 4096, 1808 and then 0.
        /// </summary>
        private void UpdateDownloadProgress(long bytesRead, long bytesTotal, string storageKey, Type attachmentType)
        {
            // Raise a per-chunk progress event
            if (DownloadProgress != null) DownloadProgress(this, new AttachmentProgressEventArgs(bytesRead, bytesTotal, storageKey, attachmentType));
        }

        private void DownloadComplete(string storageKey, Type attachmentType)
        {
            var logMessages = new List<string> {
                $"Attachment Downloader - download complete for Storage Key: {storageKey} Type: {attachmentType.Name}"
            };

            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(logMessages, LoggerLevel.Info, "System");

            // Downloaded is raised on the queue's thread, for both freshly downloaded files and
            // files already on disk.
            if (Downloaded != null) Downloaded(this, new AttachmentDownloadedEventArgs(storageKey, attachmentType));
        }

        public void ForceStop()
        {

            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Attachment Downloader - will attempt to stop any running threaded download.", LoggerLevel.Info, "System");

            // Any Stopped notification comes back through the handler attached in the constructor.
            _threadQueue.ForceStop();
        }

        public void StopWhenReady()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Attachment Downloader - will attempt to stop any running threaded download when ready.", LoggerLevel.Info, "System");

            _threadQueue.StopWhenReady();
        }

        /// <summary>
        /// The list is cleared even if the database write fails, as long as a
        /// DatabaseWriteException subscriber handled the error. In that case those attachments are
        /// not marked and are no longer tracked. With no subscriber the exception is rethrown and
        /// the list is kept.
        /// </summary>
        public void ClearDownloadedFiles()
        {
            try
            {
                if (_downloadedFiles.Any())
                {
                    if (ChangeStatusForAllUsers)
                    {
                        _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Attachment Downloader - mark attachment downloaded for all users.", LoggerLevel.Info, "System");
                        _attachmentRepo.MarkDownloadedInAllUserDatabases(_downloadedFiles);
                    }
                    else
                    {
                        _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Attachment Downloader - mark attachment downloaded for current user.", LoggerLevel.Info, "System");
                        _attachmentRepo.MarkDownloadedInCurrentUserDatabase(_downloadedFiles);
                    }
                }
            }
            catch (Exception e)
            {
                if (DatabaseWriteException != null)
                {
                    DatabaseWriteException(this, e.Message);
                }
                else
                {
                    throw;
                }
                
            }

            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Attachment Downloader - clear downloaded files.", LoggerLevel.Info, "System");
            _downloadedFiles.Clear();
        }
    }
}
