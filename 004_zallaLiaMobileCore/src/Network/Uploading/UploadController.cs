/*
 * Uploads queued records to the remote API one at a time, then runs a follow-up sync and rebuilds
 * the local caches. EnqueueUpload adds record/association pairs, and Start resets the counters,
 * disables the idle timer and calls MoveNext. MoveNext dequeues the next pair and sends it through
 * UploadRecord. The API callback either retries on ReadDone1/ReadDone2 errors, reports an error
 * through HandleError, or calls SyncComplete, which stores the outcome, cleans up local data and
 * calls MoveNext again. An empty queue starts the sync controller, whose Finished event leads to
 * ProcessComplete; all progress in between is kept in instance fields shared by these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Caching;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.DeviceInteraction;
using zallaLia.Mobile.Core.Errors;
using zallaLia.Mobile.Core.Mappers;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using zallaLia.Mobile.Core.RemoteApi;
using zallaLia.Mobile.Core.RemoteApi.Uploading;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using MoreLinq;

namespace zallaLia.Mobile.Core.Network.Uploading
{
    public class UploadController : IUploadController
    {
        private readonly IRemoteApi _remoteApi;
        private readonly ISyncController _syncController;
        private readonly IRecordRepository _recordRepo;
        private readonly IPlanLinkRepository _planLinkRepo;
        private readonly IIdleTimer _idleTimer;
        private readonly IRecordCache _cache;
        private readonly IFileUploadRequestMapper _fileUploadRequestMapper;
        private readonly IOptionGroupCacheService _optionGroupCache;
        private readonly IOptionGroupViewModelCacheService _optionGroupViewModelCache;
        private readonly IErrorHandler _errorHandler;
        private readonly IAppLoggerService _appLoggerService;
        /// <summary>
        /// The pair being uploaded: the record and its association view models. CurrentRecord is
        /// its key and is read again inside the API callback, so it must not change until that
        /// callback has run.
        /// </summary>
        private KeyValuePair<Record, List<RecordAssiciationViewModel>> _currentRecordWithAssociationsPair;
        private Record CurrentRecord => this._currentRecordWithAssociationsPair.Key;
        /// <summary>
        /// Pending record pairs. MoveNext takes them in first-in, first-out order, and HandleError
        /// clears them.
        /// </summary>
        private readonly Queue<KeyValuePair<Record, List<RecordAssiciationViewModel>>> _queue = new Queue<KeyValuePair<Record, List<RecordAssiciationViewModel>>>();

        /// <summary>
        /// Limit compared with _currentUploadAttempt, which starts at 1. Attempts 1 and 2 are
        /// retried on a ReadDone error, and a failure on attempt 3 is reported, so a record is sent
        /// at most three times.
        /// </summary>
        public const int ShouldRetryUpload = 3; //This is the upload attempt of the *third* attempt.
        private int _currentUploadAttempt = 1;

        /// <summary>
        /// Total of records enqueued, reported as RecordCount in progress events. It is not
        /// decremented on dequeue and is reset to zero only by HandleError and ProcessComplete.
        /// </summary>
        private int _queueCount;
        /// <summary>
        /// Count of records uploaded successfully in the current run; Start resets it.
        /// </summary>
        private int _completionCount;
        
        /// <summary>
        /// Local IDs of the current record's placeholder plan links. They are captured before the
        /// API call and deleted only after a successful upload.
        /// </summary>
        private IEnumerable<int> _planLinkPlaceholderIDs;
        /// <summary>
        /// Outcomes collected during a run. Start creates the list, so Start must run before any
        /// upload callback adds to it.
        /// </summary>
        private List<ProcessedRecord> _processedRecords;
        private int _processedFilesCount;
        /// <summary>
        /// File requests sent for the current record, kept so that SetCurrentItemAsComplete can add
        /// their count to the uploaded-files total.
        /// </summary>
        private IEnumerable<FileUploadRequest> _currentFileRequests;
        private FrameUploadRequest _currentFrameRequest;

        public delegate void ErrorEvent(object sender, UploadErrorEventArgs args);
        public event ErrorEvent ErrorEncountered;

        public delegate void RecordProgressEvent(object sender, UploadProgressEventArgs args);
        public event RecordProgressEvent RecordProgress;

        public delegate void SyncProgressEvent(object sender, SyncProgressEventArgs args);
        public event SyncProgressEvent SyncProgress;

        public delegate void FinishedEvent(object sender, UploadFinishedEventArgs args);
        public event FinishedEvent Finished;

        public UploadController(IRemoteApi remoteApi, 
            ISyncController syncController, 
            IRecordRepository recordRepo, 
            IPlanLinkRepository planLinkRepo,
            IIdleTimer idleTimer,
            IRecordCache cache,
            IFileUploadRequestMapper fileUploadRequestMapper,
            IOptionGroupCacheService optionGroupCache,
            IOptionGroupViewModelCacheService optionGroupViewModelCache,
            IErrorHandler errorHandler,
            IAppLoggerService appLoggerService)
        {
            this._remoteApi = remoteApi;
            this._syncController = syncController;
            this._recordRepo = recordRepo;
            this._planLinkRepo = planLinkRepo;
            this._idleTimer = idleTimer;
            this._cache = cache;
            _fileUploadRequestMapper = fileUploadRequestMapper;
            _optionGroupCache = optionGroupCache;
            _optionGroupViewModelCache = optionGroupViewModelCache;
            _errorHandler = errorHandler;
            _appLoggerService = appLoggerService;

            // Errors from the sync controller go through HandleError as well, so they also empty
            // the upload queue and re-enable the idle timer.
            this._syncController.ErrorEncountered += (object sender, SyncErrorEventArgs args) =>
            {
                this.HandleError(args.Message);
            };

            // Sync progress is re-raised as "Uploading File" out of 100, with the record
            // percentage cast to int; for example, 57.8 becomes 57.
            this._syncController.Progress += (object sender, SyncProgressEventArgs args) =>
            {
                if (this.SyncProgress != null)
                {
                    this.SyncProgress(this, new SyncProgressEventArgs("Uploading File", (int)args.Counts.RecordPercentComplete, 100));
                }
            };

            // The sync started by QueueComplete ends here, and its end completes the whole upload
            // run.
            this._syncController.Finished += (object sender, SyncFinishedEventArgs args) =>
            {
                this.ProcessComplete();
            };

            // Set once for every sync this controller triggers.
            this._syncController.DownloadRecordFiles = true;
        }

        /// <summary>
        /// Tells subscribers the message, and passes it to the error handler only when an exception
        /// is given. It then drops all pending records and re-enables the idle timer. Finished is
        /// not raised on this path, and the outcomes gathered so far stay in _processedRecords.
        /// </summary>
        private void HandleError(string message, Exception exception = null)
        {
            if (ErrorEncountered != null)
            {
                ErrorEncountered(this, new UploadErrorEventArgs(message));
            }
            if (exception != null)
            {
                _errorHandler.HandleSyncError(message, exception, null, LoggerConstants.SyncTags, LoggerConstants.SyncBreadcrumbs);
            }
            _queueCount = 0;
            _queue.Clear();

            _idleTimer.Enable();
        }

        /// <summary>
        /// Adds each dictionary entry in enumeration order and increases _queueCount. Nothing is
        /// uploaded until Start is called.
        /// </summary>
        public void EnqueueUpload(Dictionary<Record, List<RecordAssiciationViewModel>> records)
        {
            foreach (var record in records)
            {
                _queueCount++;
                _queue.Enqueue(record);
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Queued record for upload - Record Key: {record.Key}", LoggerLevel.Info, "Upload Sync");
            }
        }

        /// <summary>
        /// Resets the per-run counters and the outcome list, disables the idle timer and starts on
        /// the first queued record. With an empty queue it goes straight to the follow-up sync;
        /// _queueCount is not reset here.
        /// </summary>
        public void Start()
        {
            _completionCount = 0;
            this._idleTimer.Disable();
            this._processedRecords = new List<ProcessedRecord>();
            _processedFilesCount = 0;

            this.MoveNext();
        }

        private void MoveNext()
        {
            // An empty queue triggers the follow-up sync. If starting it throws, the error is
            // reported and nothing further is dequeued.
            if (!this._queue.Any())
            {
                try
                {
                    this.QueueComplete();
                    _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Queued upload complete.", LoggerLevel.Info, "Upload Sync");
                    return;
                }
                catch (Exception ex)
                {
                    this.HandleError(ex.Message, ex);
                    return;
                }
            }

            // Each new record starts at attempt 1. Retries go through UploadCurrentRecord instead,
            // so they keep the current count.
            this._currentRecordWithAssociationsPair = this._queue.Dequeue();
            this._currentUploadAttempt = 1;
            this.UploadCurrentRecord();
        }

        private void UploadCurrentRecord()
        {
            this.UploadRecord();
            return;
        }

        /// <summary>
        /// Collects the plan IDs of a frame request's plan links and, recursively, those of every
        /// frame request nested in its frames' values, depth first. A null request yields an empty
        /// list.
        /// </summary>
        private List<int> GetAllPlanLinkIdForRequest(IFrameRequest frameRequest)
        {
            var allPlanLinks = new List<int>();

            if (frameRequest != null)
            {
                if (frameRequest.PlanLinks != null)
                {
                    allPlanLinks.AddRange((from link in frameRequest.PlanLinks select link.PlanID));
                }

                var repeatedFrames = frameRequest.Frames ?? new List<WorkflowFrame>();

                foreach (var frame in repeatedFrames)
                {
                    foreach (var frameValue in frame.Values)
                    {
                        foreach (var frameFrameRequest in frameValue.FrameRequests)
                        {
                            allPlanLinks.AddRange(GetAllPlanLinkIdForRequest(frameFrameRequest));
                        }
                    }
                }
            }

            return allPlanLinks;
        }

        /// <summary>
        /// Builds the frame request and the file requests for CurrentRecord and sends them in one
        /// API call. An exception while building or sending goes to HandleError together with the
        /// exception, which stops the run.
        /// </summary>
        private void UploadRecord()
        {
            try
            {
                //Build file upload requests object
                _currentFrameRequest = CurrentRecord.Frames.Any()
                    ? FrameUploadRequest.FromRecord(CurrentRecord, _currentRecordWithAssociationsPair.Value)
                    : null;

               // BypassFrames is true when any frame of the record has FrameType.NoFrameData, and
               // false otherwise.
               if (_currentFrameRequest != null)
                    _currentFrameRequest.BypassFrames = (CurrentRecord?.Frames
                                                             ?.Any(x =>
                                                                 x.FrameType ==
                                                                 FrameType.NoFrameData))
                                                        ?? false;

                var fileRequests = _fileUploadRequestMapper
                    .FileRequestsForRecord(CurrentRecord, _currentRecordWithAssociationsPair.Value);

                // File requests are made distinct by storage key, keeping the first per key, so a
                // file referenced twice is sent once.
                _currentFileRequests = fileRequests.DistinctBy(request => request.StorageKey);

                // The local IDs of the placeholder pins sent (the request holds only the plans' server IDs).
                _planLinkPlaceholderIDs = CurrentRecord.PlanLinks.Where(link => link.IsPlaceholder).Select(link => link.ID).ToList();

                //Call the API
                this._remoteApi.UploadSyncItems(result =>
                {
                    // Any failed connection ends the upload of this record, either by a retry or
                    // by reporting the error.
                    if (result.ConnectionState != RemoteApiState.Success)
                    {
                        // Only failures whose message contains ReadDone1 or ReadDone2 are retried;
                        // any other failure stops the run at once.
                        if (result.ErrorMessage.Contains("ReadDone1") || result.ErrorMessage.Contains("ReadDone2"))
                        {
                            if (this._currentUploadAttempt >= ShouldRetryUpload)
                            {
                                this.HandleError(result.ErrorMessage);
                                return;
                            }
                            this._currentUploadAttempt++;
                            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Uploading queued record - Attempt No: {this._currentUploadAttempt}", LoggerLevel.Info, "Upload Sync");

                            this.UploadCurrentRecord();
                            return;
                        }

                        this.HandleError(result.ErrorMessage);
                        return;
                    }

                    // Only a successful connection reaches SyncComplete. The response's own State
                    // decides what happens next, and the queue continues whatever that State is.
                    this.SyncComplete(result.Response);
                }, _currentFileRequests, _currentFrameRequest);
            }
            catch (Exception ex)
            {
                this.HandleError(ex.Message, ex);
            }
        }

        /// <summary>
        /// Stores one outcome for the current record and one for each sub-record ID in the
        /// response, all sharing the response's state and error token. It cleans up local data only
        /// for Success or RevisionMismatch, then moves to the next record. Any other state is
        /// recorded but leaves local data untouched.
        /// </summary>
        private void SyncComplete(SyncResponse response)
        {
            var recordId = GetRecordSyncID(response);

            this._processedRecords.Add(new ProcessedRecord { RecordID = recordId, State = response.State, ErrorToken = response.ErrorToken });

            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                $"Upload sync complete - RecordID: {recordId}, " + $"State: {response?.State}, " + "Internal Server Error Token " + response?.ErrorToken, 
                LoggerLevel.Info,
                "Upload Sync");

            foreach (var subRecordId in response.SuccessfullSubRecordIds ?? new List<int>())
            {
                this._processedRecords.Add(new ProcessedRecord
                {
                    RecordID = subRecordId,
                    State = response.State,
                    ErrorToken = response.ErrorToken
                });
            }


            // Success also clears uploaded files, counts the record and deletes placeholder plan
            // links. RevisionMismatch only removes local frames or placeholders and does not count
            // as completed.
            if (response.State == SyncState.Success)
            {
                this.SetCurrentItemAsComplete(true, response.SuccessfullSubRecordIds);
            }

            if (response.State == SyncState.RevisionMismatch)
            {
                this.SetCurrentItemAsComplete(false, response.SuccessfullSubRecordIds);
            }

            this.MoveNext();
        }

        /// <summary>
        /// Uses the ID returned by the server if there is one, otherwise the record's SyncID when
        /// it is non-zero, otherwise null. For example, SyncID 12 with a response RecordID of 15
        /// gives 15, and SyncID 0 with no response ID gives null.
        /// </summary>
        private int? GetRecordSyncID(SyncResponse response)
        {
            int? recordId = null;

            if (CurrentRecord.SyncID != 0)
                recordId = CurrentRecord.SyncID;

            if (response.RecordID.HasValue)
                recordId = Convert.ToInt32(response.RecordID);

            return recordId;
        }

        /// <summary>
        /// Loads each sub-record by ID, then cleans up local data. A placeholder record is deleted
        /// along with its sub-records. Otherwise the record's frame values are removed, its
        /// sub-records are deleted, and on success its and their uploaded file paths are cleared. A
        /// progress event is raised in both the successful and the unsuccessful case.
        /// </summary>
        private void SetCurrentItemAsComplete(bool successful,  List<int> successfullSubRecordIds)
        {
            successfullSubRecordIds = successfullSubRecordIds ?? new List<int>();

            var subRecords = successfullSubRecordIds.Select(i => _recordRepo.Get(i)).ToList();

            if (CurrentRecord.IsPlaceholder)
            {
                //Delete placeholder record, frames and all from the database 
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Remove placeholder record - RecordID: {CurrentRecord?.ID}", LoggerLevel.Info, "Upload Sync");
                _recordRepo.DeletePlaceholder(CurrentRecord);

                foreach (var record in subRecords)
                {
                    _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Remove subworkflow placeholder record - RecordID: {record?.ID}", LoggerLevel.Info, "Upload Sync");
                    _recordRepo.DeletePlaceholder(record);
                }
               
            }
            else
            {
                //Delete the frame values
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Remove frames for record - RecordID: {CurrentRecord?.ID}", LoggerLevel.Info, "Upload Sync");
                _recordRepo.RemoveFrames(CurrentRecord);

                foreach (var record in subRecords)
                {
                    _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Remove subworkflow frame record - RecordID: {record?.ID}", LoggerLevel.Info, "Upload Sync");
                    _recordRepo.DeletePlaceholder(record);
                }

                if (successful)
                {
                    // Clear the current attached file paths from the database.
                    _recordRepo.ClearUploadedFiles(CurrentRecord);
                    foreach (var record in subRecords)
                    {
                        _recordRepo.ClearUploadedFiles(record);
                    }
                }
            }
           
            // Only a success adds to the file and completion totals, so the count of files
            // uploaded in Finished excludes records that came back with a mismatch.
            if (successful)
            {
                this._processedFilesCount += _currentFileRequests.Count();
                this._completionCount += 1;

                _planLinkRepo.DeletePlaceholders(_planLinkPlaceholderIDs);
            }
            

            // RecordsProcessed counts only successes. For example, 3 queued records with 1
            // mismatch end at 2 of 3.
            if (this.RecordProgress != null)
            {
                var args = new UploadProgressEventArgs()
                {
                    RecordCount = this._queueCount,
                    RecordsProcessed = this._completionCount
                };

              
                this.RecordProgress(this, args);
            }
        }

        /// <summary>
        /// The follow-up sync drives completion through its own events: Finished leads to
        /// ProcessComplete and errors lead to HandleError.
        /// </summary>
        private void QueueComplete()
        {
            this._syncController.Start();
        }

        /// <summary>
        /// Runs after the sync finishes. It rebuilds the record cache, then the option group cache,
        /// then the view model cache from the option groups that the rebuilt cache returns, so the
        /// second rebuild must come before the third. It then reports all outcomes and the file
        /// count and re-enables the idle timer.
        /// </summary>
        private void ProcessComplete()
        {
            this._cache.RebuildCache();
            this._optionGroupCache.RebuildCache();
            
            var usedOptionGroupIDs = this._optionGroupCache.GetAll();
            this._optionGroupViewModelCache.RebuildCache(usedOptionGroupIDs);

            if (this.Finished != null)
            {
                this.Finished(this, new UploadFinishedEventArgs(this._processedRecords, _processedFilesCount));
            }

            // Resetting here makes the next run's progress total count only newly queued records.
            this._queueCount = 0;

            _idleTimer.Enable();
        }
    }
}
