/*
 * Drives a project download sync on the device: it can fetch and install a prebuilt project
 * database, then streams sync objects from the server into SQLite, then rebuilds per-user tables
 * and downloads missing plans, signatures and record files. Each stage is started from the
 * callback or Stopped event of the one before it. The order is Start, binary download and install,
 * PerformDbSync, SyncStateReceived, the object stream feeding ProcessBytes through the thread
 * queue, ObjectProcessingQueueStopped, the progress-schedule, record-definition and record tables,
 * ApiCallBack and finally FinishSyncSession. _highestSyncDelta carries the resume point between
 * stages, and _syncCounts is the one counts object passed with every Progress event. Failures go
 * through HandleError, which sets _errorState so that later handlers cancel or skip their work.
 */
using System;
using Cirrious.CrossCore;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Cirrious.MvvmCross.Plugins.File;
using zallaLia.Mobile.Core.Threading;
using zallaLia.Mobile.Core.Converters;
using zallaLia.Mobile.Core.DeviceInteraction;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Network.Shared;
using zallaLia.Mobile.Core.RemoteApi;
using zallaLia.Mobile.Core.Throttling;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Repositories;
using zallaLia.Mobile.Core.Errors;
using zallaLia.Mobile.Core.Utilities;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Data.Records;
using Project = zallaLia.Mobile.Core.Data.Local.Project;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class SyncController : ISyncController, IObjectStreamProcessor
    {
        #region Events
        /// <summary>
        /// ErrorEncountered, Progress and Finished start with no handler, so every place that
        /// raises them checks for null first.
        /// </summary>
        public event SyncErrorEvent ErrorEncountered;
        public event SyncProgressEvent Progress;
        public event SyncFinishedEvent Finished;
        /// <summary>
        /// Starts as an empty delegate so OnAccuracyLost can raise it without a null check.
        /// ObjectWritten raises it for each object written once the count nears the expected total.
        /// </summary>
        public event EventHandler AccuracyLost = delegate { };
        public virtual void OnAccuracyLost(object sender)
        {
            AccuracyLost(sender, EventArgs.Empty);
        }
        #endregion

        #region Dependencies
        readonly IRemoteApi _api;
        readonly ISessionContext _session;
        /// <summary>
        /// Last sync state returned by the server; its ObjectCount sizes the database progress
        /// counts in SyncStateReceived.
        /// </summary>
        SyncStateResult _syncState;
        readonly ISyncObjectWriter _writer;
        readonly IThreadQueue _threadQueue;
        readonly IAttachmentDownloader _attachmentDownloader;
        readonly IProjectBinaryDownloader _projectBinaryDownloader;
        readonly IIdleTimer _idleTimer;
        readonly IErrorHandler _errorHandler;
        readonly IAppLoggerService _appLoggerService;
        readonly IJsonDeserializer _deserializer;
        readonly IComplexObjectWriter _complexObjectWriter;
        readonly IMvxFileStore _fileStore;
        readonly IAttachmentRepository _attachmentRepo;
        readonly IRepository<Project> _projectRepo;
        readonly IUserDatabaseService _userDatabaseService;
        readonly IUserRecordDefinitionRepository _userRecordDefinitionRepository;
        readonly IThrottle _progressThrottle;

        /// <summary>
        /// Server-side ProjectID captured at Start and used for requests and database switching. It
        /// differs from CurrentProject.ID, the local SQLite row ID that the repositories take.
        /// </summary>
        int _currentProjectID;
        /// <summary>
        /// Resume point of the sync. It starts at the project's stored SyncDelta, is replaced by
        /// the delta of an installed binary, and rises to the highest TransactionID written. It is
        /// the Delta of every request and is saved to the project when the queue finishes.
        /// </summary>
        int _highestSyncDelta;
        string _syncStageText;
        /// <summary>
        /// Set by HandleError and cleared by Start. The queue-stopped, plans-callback and finish
        /// handlers check it so they cancel or skip work after a failure.
        /// </summary>
        bool _errorState;
        LastSyncInfo _lastSyncInfo;
        /// <summary>
        /// Makes sure the corrected object count is requested from the server only once for this
        /// controller.
        /// </summary>
        bool _lostSyncProgressAccuracy;
        /// <summary>
        /// One counts object for the controller's lifetime; every Progress and Finished event
        /// carries this same instance.
        /// </summary>
        SyncProgressCounts _syncCounts;
        /// <summary>
        /// Stream currently being read. It is replaced on each retry and set to null by
        /// StopCurrentStream.
        /// </summary>
        ObjectStream _objectStream;

        public const int FileSizeChunk = 8192;
        public const float FileSizeMultiplierHack = 1.25f;

        readonly IPlanUserRepository _planUserRepository;
        readonly IUserRecordRepository _userRecordRepository;
        readonly IProgressScheduleService _progressScheduleService;
        #endregion

        #region Properties
        /// <summary>
        /// Sent in every request. If the server answers ClientOutOfDate to this version, the sync
        /// ends with an upgrade message.
        /// </summary>
        public int ProtocolVersion { get { return 18; } }
        /// <summary>
        /// When true, plans and signatures are downloaded even if their file already exists in the
        /// file store. Start also copies it to the downloader.
        /// </summary>
        public bool ForceFileDownloads { get; set; }
        /// <summary>
        /// Start copies this and ResyncRecordFiles to the downloader. ObjectWritten checks them to
        /// queue record and markup files as they are written.
        /// </summary>
        public bool DownloadRecordFiles { get; set; }
        public bool ResyncRecordFiles { get; set; }
        public bool ForceProfileDbSync { get; set; }
        public bool ErrorOccured { get; set; }
        #endregion

        /// <summary>
        /// Stores the dependencies and subscribes to the collaborators' events once, here. Each
        /// later stage is triggered by one of these handlers rather than by a direct call.
        /// </summary>
        public SyncController(
            IRemoteApi api,
            ISessionContext session,
            ISyncObjectWriter writer,
            IThreadQueue threadQueue,
            IRepository<Project> projectRepo,
            IAttachmentRepository attachmentRepo,
            IAttachmentDownloader attachmentDownloader,
            IProjectBinaryDownloader projectBinaryDownloader,
            IMvxFileStore fileStore,
            IIdleTimer idleTimer,
            IThrottleFactory throttleFactory,
            IErrorHandler errorHandler,
            IAppLoggerService appLoggerService,
            IJsonDeserializer deserializer,
            IComplexObjectWriter complexObjectWriter,
            IPlanUserRepository planUserRepository,
            IUserDatabaseService userDatabaseService,
            IUserRecordRepository userRecordRepository,
            IProgressScheduleService progressScheduleService,
            IUserRecordDefinitionRepository userRecordDefinitionRepository
        )
        {
            _api = api;
            _session = session;
            _writer = writer;
            _threadQueue = threadQueue;
            _projectRepo = projectRepo;
            _attachmentRepo = attachmentRepo;
            _fileStore = fileStore;
            _attachmentDownloader = attachmentDownloader;
            _projectBinaryDownloader = projectBinaryDownloader;
            _idleTimer = idleTimer;
            _errorHandler = errorHandler;
            _appLoggerService = appLoggerService;
            _deserializer = deserializer;
            _complexObjectWriter = complexObjectWriter;
            _syncCounts = new SyncProgressCounts();
            _planUserRepository = planUserRepository;
            _userDatabaseService = userDatabaseService;

            // Exceptions thrown inside queued work become sync errors. The queue's Stopped event
            // starts the stage that follows the object stream.
            _threadQueue.Exception += (sender, args) => HandleError(args.Exception.Message, args.Exception);
            _threadQueue.Stopped += ObjectProcessingQueueStopped;

            // Simple writes and complex writes both feed ObjectWritten, so every written object
            // advances the database progress count.
            _writer.WroteObject += ObjectWritten;

            _complexObjectWriter.ObjectWritten += ComplexObjectWritten;

            // Binary download failures end the sync. Progress and completion move the binary stage
            // forward.
            _projectBinaryDownloader.Exception += (sender, args) => HandleError(args.ErrorMessage);
            _projectBinaryDownloader.DownloadProgress += OnBinaryDownloadProgress;
            _projectBinaryDownloader.Downloaded += OnBinaryDownloaded;

            // These fire while InstallProjectDatabaseFromZip extracts the downloaded archive.
            // Completion leads on to the database sync.
            _userDatabaseService.DatabaseInstallProgress += OnBinaryInstallProgress;
            _userDatabaseService.DatabaseInstalled += OnBinaryInstalled;

            _attachmentDownloader.Exception += (sender, args) => HandleError(args.Exception.Message, args.Exception);
            _attachmentDownloader.Downloaded += OnAttachmentDownloaded;
            // When the downloader stops, either after StopWhenReady in ApiCallBack or after
            // ForceStop in HandleError, FinishSyncSession runs. In the error case it returns
            // early.
            _attachmentDownloader.Stopped += FinishSyncSession;
            // The sync controller will only use one thread, and to avoid writing to sqlite and downloading files at the same time
            // in case there are thread locking problems we can keep the record file download until sync is finished
            _attachmentDownloader.DownloadRecordFiles = false;

            // UpdateProgress from the per-object write handler goes through this throttle instead
            // of being called for every object.
            _progressThrottle = throttleFactory.GetThrottle();
            _userRecordRepository = userRecordRepository;
            _progressScheduleService = progressScheduleService;

            _userRecordDefinitionRepository = userRecordDefinitionRepository;

            // Clears the sync breadcrumbs left by earlier runs so the logs for this run start
            // fresh.
            _appLoggerService?.TrackAppClearBreadcrumbs(LoggerConstants.SyncBreadcrumbs);
        }

        #region Public Methods
        /// <summary>
        /// Copies the download flags to the downloader, resets the error flag and captures the
        /// project's delta and server ID. It then disables the idle timer for the whole sync and
        /// chooses between a binary download and a direct database sync.
        /// </summary>
        public void Start()
        {
            _attachmentDownloader.ForceDownload = ForceFileDownloads;
            _attachmentDownloader.DownloadRecordFiles = DownloadRecordFiles;
            _attachmentDownloader.ResyncRecordFiles = ResyncRecordFiles;

            // Cleared here so a controller that hit an error before can run a new sync.
            _errorState = false;
            _highestSyncDelta = _session.CurrentProject.SyncDelta;
            _currentProjectID = _session.CurrentProject.ProjectID;
            // Re-enabled only by FinishSyncSession or HandleError.
            _idleTimer.Disable();
            // The queue must be running before any stream starts, because ProcessBytes enqueues
            // every received object on it.
            _threadQueue.Start();
            _writer.SyncRoot = _session.CurrentProject;

            // Record of this run. It is saved to the profile database now and again after each
            // stage, with that stage's end delta or duration.
            _lastSyncInfo = new LastSyncInfo()
            {
                ProjectID = _session.CurrentProject.ProjectID,
                ProjectName = _session.CurrentProject.Name,
                SyncStartDelta = _session.CurrentProject.SyncDelta,
                LastSyncDateTime = DateTime.UtcNow            
            };

            _session.SaveLastSyncDate();

            _userDatabaseService.SaveLastSyncInfoInProfileDb(_lastSyncInfo);

            // A prebuilt database is considered only for a first sync. That means delta 0, no
            // forced profile sync, the project not yet recorded as synced in the profile database
            // and no project database on the device. Any other case goes straight to the
            // incremental sync.
            if (_highestSyncDelta == 0 && !ForceProfileDbSync && !_userDatabaseService.ProjectHasBeenSyncedInProfileDb(_session.CurrentProject.ID)
                && !_userDatabaseService.ProjectDatabaseExists(_session.CurrentProject.ProjectID))
            {
                // The server's answer decides the route: a binary download when one is available,
                // otherwise the normal object stream.
                _projectBinaryDownloader.CheckForProjectBinary(_session.CurrentProject.ProjectID, (projectBinary) =>
                {
                    if (projectBinary.IsAvailable)
                    {
                        _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                            "Starting project binary download.", 
                            LoggerLevel.Info,
                            "Download Sync");

                        PerformBinaryDownload(projectBinary);
                    }
                    else
                    {
                        _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                            "Starting DB sync as no project binary.", 
                            LoggerLevel.Info,
                            "Download Sync");

                        PerformDbSync();
                    }
                });
            }
            else
            {
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                    "Starting DB sync.", 
                    LoggerLevel.Info,
                    "Download Sync");

                PerformDbSync();
            }
        }

        /// <summary>
        /// Resets the binary counters using the size the server reported and raises an initial
        /// Progress. It then starts the asynchronous download; OnBinaryDownloadProgress and
        /// OnBinaryDownloaded continue from here.
        /// </summary>
        void PerformBinaryDownload(ProjectBinary projectBinary)
        {
            _syncStageText = "Downloading Database...";
            _syncCounts.BinarySyncStartTime = DateTime.Now;
            _syncCounts.BinaryDownloadBytesRead = 0;
            _syncCounts.BinaryDownloadBytesTotal = projectBinary.FileSizeBytes;
            _syncCounts.DisplayCounts = true;

            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                _syncStageText, 
                LoggerLevel.Info,
                "Download Sync");

            if (Progress != null)
                UpdateProgress();

            _projectBinaryDownloader.StartAsync(projectBinary);
        }

        void OnBinaryDownloadProgress(object sender, BinaryProgressEventArgs args)
        {
            _syncCounts.BinaryDownloadBytesRead = args.BytesRead;
            UpdateProgress();
        }

        /// <summary>
        /// Marks the download as fully read in the counts, then installs the zip. A failed install
        /// is reported here. A successful one continues in OnBinaryInstalled through
        /// DatabaseInstalled.
        /// </summary>
        void OnBinaryDownloaded(object sender, BinaryDownloadedEventArgs args)
        {
            _syncCounts.BinaryInstallBytesTotal = args.FileSizeBytes;
            _syncCounts.BinaryDownloadBytesRead = _syncCounts.BinaryDownloadBytesTotal;
            UpdateProgress();

            _userDatabaseService.InstallProjectDatabaseFromZip(args.ProjectID, args.ZipPath).ContinueWith(task => 
            {
                if (task.Exception != null)
                {
                    // Flatten unwraps nested aggregate exceptions so that the first underlying
                    // failure's message is the one reported.
                    var innerException = task.Exception.Flatten().InnerExceptions.FirstOrDefault();

                    _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                        new List<string> { "Error performing binary installation during sync." }, 
                        LoggerLevel.Error,
                        "Download Sync");

                    HandleError(innerException.Message, innerException);
                }
            });
        }

        void OnBinaryInstallProgress(object sender, ExtractProgressEventArgs args)
        {
            _syncCounts.BinaryInstallBytesRead = args.BytesRead;
            _syncCounts.BinaryInstallBytesTotal = args.BytesTotal;
            UpdateProgress();
        }

        /// <summary>
        /// Points the session at the installed database and prepares it for the current user. It
        /// then adopts the delta stored in that database, so the following database sync streams
        /// only changes newer than the binary.
        /// </summary>
        void OnBinaryInstalled(object sender, FileExtractedEventArgs args)
        {
            // Read before the switch, so this is the local ID of the project in the database that
            // was in use when the sync started.
            var oldSqliteProjectId = _session.CurrentProject.ID;
            _userDatabaseService.SwitchToDatabaseContainingProjectData(_currentProjectID);

            // The project ID for current sync is different from the one that being 
            // loaded from the downloaded zip file
            int newSyncDelta;
            _userDatabaseService.PrepareProjectDatabaseForCurrentUser(
                _currentProjectID, 
                oldSqliteProjectId, 
                out newSyncDelta);
                
            _session.CurrentProject.SyncDelta = newSyncDelta;
            _highestSyncDelta = newSyncDelta;

            _userDatabaseService.SaveCurrentProjectInProfileDb();

            UpdateProgress();

            _syncCounts.BinarySyncEndTime = DateTime.Now;
            // Binary stage duration in whole seconds, from the start time set in
            // PerformBinaryDownload.
            _lastSyncInfo.BinarySyncDuration = (int)_syncCounts.BinarySyncTimeTaken.TotalSeconds;
            _userDatabaseService.SaveLastSyncInfoInProfileDb(_lastSyncInfo);

            PerformDbSync();
        }

        /// <summary>
        /// Switches to the project's database, then asks the server for the sync state from
        /// _highestSyncDelta. SyncStateReceived continues from here.
        /// </summary>
        void PerformDbSync()
        {
            _userDatabaseService.SwitchToDatabaseContainingProjectData(_currentProjectID);

            _syncCounts.DisplayCounts = true;
            UpdateProgress();

            var syncStateRequest = new SyncStateRequest
            {
                Credentials = GetCredentials(),
                Delta = _highestSyncDelta,
                ProjectID = _currentProjectID,
                ProtocolVersion = ProtocolVersion
            };

            _api.GetSyncStateAsync(syncStateRequest, SyncStateReceived);
        }

        void BeginObjectStream()
        {
            var request = BuildRequest();
            MakeRequest(request);
        }

        /// <summary>
        /// Tears down any previous stream first, so a retry never leaves two streams feeding the
        /// queue. The request always uses Resilient mode and the current resume delta.
        /// </summary>
        ObjectStreamRequest BuildRequest()
        {
            StopCurrentStream();

            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                $"Starting new stream at: {_highestSyncDelta}", 
                LoggerLevel.Info,
                "Download Sync");

            return new ObjectStreamRequest
            {
                Credentials = GetCredentials(),
                ProjectID = _session.CurrentProject.ProjectID,
                Delta = _highestSyncDelta,
                ProtocolVersion = ProtocolVersion,
                SyncMode = SyncMode.Resilient
            };
        }

        /// <summary>
        /// A failed connection ends the sync. Otherwise the stream is wrapped with this controller
        /// as its processor, so each object it reads arrives in ProcessBytes.
        /// </summary>
        void MakeRequest(ObjectStreamRequest request)
        {
            _api.BeginObjectStream(request, result =>
            {
                if (result.ConnectionState != ApiConnectionState.Success)
                {
                    HandleError(result.ErrorMessage);
                    return;
                }

                _objectStream = new ObjectStream(result.Stream) { Processor = this };
                _objectStream.WholeStreamProcessed += AllowCompletionAndStartAttachmentDownload;
                _objectStream.Error += RetryOrHandleError;
                _objectStream.Process();
            });
        }

        /// <summary>
        /// Clearing the queue drops objects that were read but not yet written. Because
        /// _highestSyncDelta rises only after a write, the next request resumes after the last
        /// written object. The handlers are removed so the old stream's events cannot trigger
        /// completion or another retry.
        /// </summary>
        void StopCurrentStream()
        {
            if (_objectStream != null)
            {
                _objectStream.ForceStop();
                _threadQueue.Clear();
                _objectStream.WholeStreamProcessed -= AllowCompletionAndStartAttachmentDownload;
                _objectStream.Error -= RetryOrHandleError;
                _objectStream = null;
            }
        }

        /// <summary>
        /// Reading is done but queued writes may remain. StopWhenReady lets them drain, and the
        /// queue's Stopped event then runs ObjectProcessingQueueStopped.
        /// </summary>
        void AllowCompletionAndStartAttachmentDownload()
        {
            _threadQueue.StopWhenReady();
        }

        /// <summary>
        /// Stops the current reading and any pending writes, then either restarts the stream from
        /// the current delta or ends the sync with the stream's exception. It is also called from
        /// inside queued work when a single object fails to deserialize or write.
        /// </summary>
        void RetryOrHandleError(ObjectStream objStream, ObjectStreamErrorArgs args)
        {
            if (_threadQueue != null)
            {
                _threadQueue.Clear();
            }
            if (_objectStream != null)
            {
                _objectStream.ForceStop();
            }
            // A true result means the retry limit for this delta has been reached, so no further
            // attempt is made.
            if (IncrementRetryCountAndCheckForRetry())
            {
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                    $"Retry count exceeded: {_retryAttemptsWithSameDelta}", 
                    LoggerLevel.Warn,
                    "Download Sync");

                HandleError(args.Exception.Message, args.Exception);
                return;
            }

            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                $"Start object stream", 
                LoggerLevel.Warn,
                "Download Sync");

            BeginObjectStream();
        }

        /// <summary>
        /// Retries are counted per resume delta, so a stream that makes progress between failures
        /// gets a fresh allowance.
        /// </summary>
        const int AllowedRetriesWithSameSyncDelta = 10;

        int _retryAttemptsWithSameDelta;
        int _lastSeenSyncDeltaWhenErrored;
        /// <summary>
        /// Resets the count when the delta has moved since the last error. It returns true once the
        /// count has reached the limit; otherwise it counts this retry and returns false. Example:
        /// with the delta stuck, errors one to ten raise the count from 0 to 10 and each one
        /// retries; the eleventh finds 10 &gt;= 10 and returns true.
        /// </summary>
        bool IncrementRetryCountAndCheckForRetry()
        {
            if (_lastSeenSyncDeltaWhenErrored != _highestSyncDelta)
            {
                _lastSeenSyncDeltaWhenErrored = _highestSyncDelta;
                _retryAttemptsWithSameDelta = 0;
            }

            if (_lastSeenSyncDeltaWhenErrored == _highestSyncDelta && _retryAttemptsWithSameDelta >= AllowedRetriesWithSameSyncDelta)
            {
                return true;
            }
            
            _retryAttemptsWithSameDelta++;
            return false;
        }

        /// <summary>
        /// A new sync object has been received from the server. Now convert it and save it to the database, where it will be processed.
        /// </summary>
        /// <param name="bytes"></param>
        public virtual void ProcessBytes(byte[] bytes)
        {
            // Enqueue this bit so that we don't process it in the ObjectStream's thread.
            // That thread should only be responsible for reading from the stream.
            _threadQueue.Enqueue(() =>
            {
                SyncObject obj;
                try
                {
                    // Deserializing and writing share one try block, so a failure in either
                    // restarts the stream instead of skipping the object.
                    obj = _deserializer.Deserialize<SyncObject>(bytes, Encoding.UTF8);
                    _writer.WriteSyncObject(obj);
                }
                catch (Exception e)
                {
                    _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                        new List<string> { "Error processing bytes during sync." }, 
                        LoggerLevel.Error,
                        "Download Sync");

                    RetryOrHandleError(_objectStream, new ObjectStreamErrorArgs(e));
                    return;
                }

                // The delta advances only after a successful write, and only upward, so
                // TransactionIDs arriving out of order cannot move the resume point back. Example:
                // writes of 120, 118 and 125 leave it at 125.
                if (obj.TransactionID > _highestSyncDelta)
                {
                    _highestSyncDelta = obj.TransactionID;
                }
            });
        }

        /// <summary>
        /// Raises Progress with the current stage text and the shared counts object, so listeners
        /// holding the args see later changes to that instance.
        /// </summary>
        void UpdateProgress()
        {
            var syncProgressEventArgs = new SyncProgressEventArgs(_syncStageText, _syncCounts);
            if (Progress != null)
                Progress(this, syncProgressEventArgs);
        }

        #region Internal methods
        /// <summary>
        /// Runs when the queue has drained, either after the stream ends or after a ForceStop. In
        /// the error state it cancels the writer session. Otherwise it writes buffered and complex
        /// objects, ends the session, saves the new delta and starts the table-building chain.
        /// </summary>
        void ObjectProcessingQueueStopped(object sender, ThreadQueueStoppedEventArgs args)
        {
            if (_errorState)
            {
                _writer.CancelSession();
                return;
            }

            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                "SyncObjects finished processing, starting Complex Object Writer", 
                LoggerLevel.Info,
                "Download Sync");

            //begin the complex additions
            try
            {
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                    "Check for unsync'd buffered objects.", 
                    LoggerLevel.Info,
                    "Download Sync");

                _writer.CheckBuffer();

                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                    "Write complex objects to database.", 
                    LoggerLevel.Info,
                    "Download Sync");

                _complexObjectWriter.WriteComplexObjects();

                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                    "End sync DB session.", 
                    LoggerLevel.Info,
                    "Download Sync");

                _writer.EndSession();

                // The project's delta is saved only after EndSession returns. An exception in an
                // earlier step goes to HandleError and leaves the stored delta unchanged.
                _session.CurrentProject.SyncDelta = _highestSyncDelta;
                _projectRepo.Save(_session.CurrentProject);
                // Sets the count equal to the total so the database stage shows as complete,
                // whatever the incremental count reached.
                _syncCounts.DbTranCount = _syncCounts.DbTranTotal;
                _syncCounts.DbTranEndTime = DateTime.Now;
                UpdateProgress();

                _lastSyncInfo.SyncEndDelta = _highestSyncDelta;
                _lastSyncInfo.DbTranSyncDuration = (int)_syncCounts.DbTranTimeTaken.TotalSeconds;
                _userDatabaseService.SaveLastSyncInfoInProfileDb(_lastSyncInfo);

                _userDatabaseService.SaveCurrentProjectInProfileDb();

                // The project's database is selected again before the table-building requests,
                // whose callbacks write into it.
                _userDatabaseService.SwitchToDatabaseContainingProjectData(_currentProjectID);
                BuildProgressSchedulesSearchedRecordsTable();

                _session.LoadCurrentUser();
            }
            catch (Exception e)
            {
                HandleError(e.Message, e);
            }
        }

        /// <summary>
        /// Receives the server IDs of the plans this user may view and rewrites the PlanUser rows
        /// for the current user. It then works out which plan and signature files are missing,
        /// seeds the counts and starts the downloader, asking it to stop once its queue is empty so
        /// FinishSyncSession runs.
        /// </summary>
        public void ApiCallBack(ApiResult<IEnumerable<int>> result)
        {
            if (result.ConnectionState != ApiConnectionState.Success)
            {
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                    new List<string> { "Error (network) performing api callback for plans/assets during sync." }, 
                    LoggerLevel.Error,
                    "Download Sync");

                HandleError(result.ErrorMessage);
                return;
            }

            try
            {
                // A failure elsewhere may have ended the sync while this request was in flight.
                if (_errorState)
                    return;
                    
                var currentSqliteProjectId = _session.CurrentProject.ID;
                var viewablePlansIds = result.Response.ToList();

                // Only local plans whose SyncID appears in the server list are kept; these are the
                // viewable plans in this database.
                var viewablePlansIdsOfCurrentUser = _attachmentRepo.GetAllPlansForProject(currentSqliteProjectId)
                    .ToList()
                    .Where(x => viewablePlansIds.Contains(x.SyncID))
                    .ToArray();
                var userPlans = viewablePlansIdsOfCurrentUser.Select(x => new PlanUser { UserID = _session.CurrentUser.ID, PlanID = x.ID }).ToList();

                //sort permissions for current user and delete not viewable plan records
                _attachmentRepo.DeleteClosedRecordFiles();
                _planUserRepository.AddViewablePlans(userPlans);

                // Rows for this user whose plan is not in the viewable list are deleted, so a plan
                // that is no longer viewable loses its link.
                var allNotViewablePlansForCurrentUser = (from p in _planUserRepository.All
                    where p.UserID == _session.CurrentUser.ID && userPlans.All(x => x.PlanID != p.PlanID)
                    select p);
                _planUserRepository.DeleteNotViewablePlans(allNotViewablePlansForCurrentUser);

                _syncCounts.PlanAssetStartTime = DateTime.Now;

                var missingPlans = GetMissingPlansForProject(viewablePlansIdsOfCurrentUser).ToList();
                var missingAssets = GetMissingAssetsForProject(currentSqliteProjectId).ToList();

                // Files already on disk count as done. Example: 40 server IDs with 5 plans missing
                // locally give PlanTotal 40 and PlanCount 35.
                UpdatePlansCounts(viewablePlansIds.Count(), missingPlans.Count());
                UpdateAssetsCount();

                _syncCounts.PlanAssetCountsRetrieved = true;

                EnqueuePlansDownload(missingPlans);
                EnqueueAssetsDownload(missingAssets);

                UpdateProgress();
                // The downloader drains what was queued here and in ObjectWritten, then raises
                // Stopped.
                _attachmentDownloader.Start();
                _attachmentDownloader.StopWhenReady();
            }
            catch (Exception exception)
            {
                var message = "Error syncing plans/assets.";

                // Only system administrators see the exception text in the reported message.
                if (_session.CurrentUser.IsSystemAdministrator)
                {
                    message += " " + exception.Message;
                }

                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                    new List<string> { "Error performing api callback for plans/assets during sync." }, 
                    LoggerLevel.Error,
                    "Download Sync");

                HandleError(message, exception);
            }
        }

        /// <summary>
        /// Sets the plans stage text, restarts its timer and requests the viewable plan IDs.
        /// ApiCallBack continues from here.
        /// </summary>
        void DownloadMissingPlansAndAssets()
        {
            if (_errorState)
                return;

            _syncStageText = "Loading Plans and Assets...";

            _syncCounts.PlanAssetStartTime = DateTime.Now;

            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                _syncStageText, 
                LoggerLevel.Info,
                "Download Sync");

            var syncStateRequest = new SyncStateRequest
            {
                Credentials = GetCredentials(),
                Delta = _highestSyncDelta,
                ProjectID = _session.CurrentProject.ProjectID,
                ProtocolVersion = ProtocolVersion
            };
            _api.GetMatchingPlans(syncStateRequest, ApiCallBack);
        }

        /// <summary>
        /// Sends two separate requests with the same parameters. The record-definition table is
        /// refilled in the first callback. The records callback refills the record table and moves
        /// the chain on to plans and assets.
        /// </summary>
        void BuildUserRecordTable()
        {
            var syncStateRequest = new SyncStateRequest()
            {
                Credentials = GetCredentials(),
                Delta = _highestSyncDelta,
                ProjectID = _session.CurrentProject.ProjectID,
                ProtocolVersion = ProtocolVersion
            };

            _api.GetMatchingRecordDefinition(syncStateRequest, (ApiResult<IEnumerable<int>> result) => {
                if (result.ConnectionState != ApiConnectionState.Success)
                {
                    _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                        new List<string> { "Error (network) building user record table while getting matching record definitions during sync." }, 
                        LoggerLevel.Error,
                        "Download Sync");

                    HandleError(result.ErrorMessage);
                    return;
                }

                // The table is emptied before the insert, so it holds only the IDs in this
                // response.
                _userRecordDefinitionRepository.CreateUserRecordDefinitionTable();
                _userRecordDefinitionRepository.ClearTable();
                _userRecordDefinitionRepository.AddUserRecordDefinition(result.Response);            
            });


            _api.GetMatchingRecords(syncStateRequest, (ApiResult<IEnumerable<int>> result) => {
                if (result.ConnectionState != ApiConnectionState.Success)
                {
                    _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                        new List<string> { "Error (network) building user record table while getting matching records during sync." }, 
                        LoggerLevel.Error,
                        "Download Sync");

                    HandleError(result.ErrorMessage);
                    return;
                }

                _userRecordRepository.CreateUserRecordTable();
                _userRecordRepository.Clear();

                var allRecoldIds = result.Response.ToList();

                _syncCounts.TotalRecordsCount = allRecoldIds.Count;

                var allRecoldIdsCopy = allRecoldIds;
                // Sorted, then inserted in blocks of 500. Example: 1,234 IDs go in as 500, 500 and
                // 234, and the last block takes the first branch; InsertedRecordsCount reaches
                // 1,234 and Progress is raised after each block. A final block of exactly 500
                // takes the second branch with the same result.
                allRecoldIdsCopy.Sort();

                while(allRecoldIdsCopy.Count > 0)
                {
                    _userRecordRepository.AddAllUserRecords(allRecoldIdsCopy.Take(500));

                    if (allRecoldIdsCopy.Count <= 500 && allRecoldIdsCopy.Count % 500 > 0)
                    {
                        _syncCounts.InsertedRecordsCount += allRecoldIdsCopy.Count;
                        allRecoldIdsCopy.RemoveRange(0, allRecoldIdsCopy.Count);

                        UpdateProgress();
                    }
                    else
                    {
                        _syncCounts.InsertedRecordsCount += 500;
                        allRecoldIdsCopy.RemoveRange(0, 500);

                        UpdateProgress();
                    }
                }

                _userRecordRepository.AddLocalRecords();

                DownloadMissingPlansAndAssets();
            });
        }

        /// <summary>
        /// First table step after the object stream. It replaces the stored progress-schedule
        /// searched records with the server's list, then continues to BuildUserRecordTable. A
        /// network failure ends the chain here.
        /// </summary>
        void BuildProgressSchedulesSearchedRecordsTable()
        {
            var syncStateRequest = new SyncStateRequest()
            {
                Credentials = GetCredentials(),
                Delta = _highestSyncDelta,
                ProjectID = _session.CurrentProject.ProjectID,
                ProtocolVersion = ProtocolVersion
            };

            _api.GetProgressSchedulesSearchedRecords(syncStateRequest, (ApiResult<RemoteApi.ProgressSchedules.ProgressSchedulesSearchedRecordsResponse> apiResult) => {
                if (apiResult.ConnectionState != ApiConnectionState.Success)
                {
                    _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                        new List<string> { "Error (network) building progress schedules searched records table while getting searched records during sync." }, 
                        LoggerLevel.Error,
                        "Download Sync");

                    HandleError(apiResult.ErrorMessage);
                    return;
                }

                _progressScheduleService.DeleteProgressSchedulesSearchedRecords();

                if (apiResult.Response.ProgressSchedulesSearchedRecords.Any())
                {
                    // Groups record IDs by schedule. Example: pairs (1,10), (1,11) and (2,20)
                    // become 1 → [10, 11] and 2 → [20], giving one insert per schedule.
                    var searchedRecords = apiResult.Response.ProgressSchedulesSearchedRecords
                                                             .GroupBy(pssr => pssr.ProgressScheduleId)
                                                             .ToDictionary(pssrg => pssrg.Key, pssrg => pssrg.Select(pssr => pssr.RecordId).ToList());

                    foreach (var searchedRecord in searchedRecords)
                    {
                        _progressScheduleService.InsertProgressScheduleSearchedRecords(searchedRecord.Key, searchedRecord.Value.ToList());
                    }
                }

                BuildUserRecordTable();
            });
        }

        /// <summary>
        /// Handler for the downloader's Stopped event and the last stage of a successful sync. In
        /// the error state it only logs, because HandleError has already reported the error and
        /// re-enabled the idle timer.
        /// </summary>
        void FinishSyncSession(object sender, ThreadQueueStoppedEventArgs args)
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                "Attempting to finalise sync session.", 
                LoggerLevel.Info,
                "Download Sync");

            if (_errorState)
            {
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                    "Error finalising sync session.", 
                    LoggerLevel.Info,
                    "Download Sync");

                return;
            }

            try
            {
                UpdateProgress();

                // Finished is raised only if this clean-up and saving succeeds; a failure here is
                // reported through HandleError instead.
                _attachmentDownloader.ClearDownloadedFiles();
                _syncCounts.PlanAssetEndTime = DateTime.Now;

                _lastSyncInfo.PlanAssetSyncDuration = (int)_syncCounts.PlanAssetTimeTaken.TotalSeconds;
                _userDatabaseService.SaveLastSyncInfoInProfileDb(_lastSyncInfo);

                _userDatabaseService.SwitchToDatabaseContainingProjectData(_currentProjectID);

                _idleTimer.Enable();
            }
            catch(Exception e)
            {
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                    new List<string> { "Error (network) attempting to finalise sync." },
                    LoggerLevel.Error,
                    "Download Sync");

                HandleError(e.Message, e);
                return;
            }

            if (Finished != null)
                Finished(this, new SyncFinishedEventArgs(this, _syncCounts));                              
            
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                $"Sync session complete. New delta: {_highestSyncDelta}", 
                LoggerLevel.Info,
                "Download Sync");
        }

        /// <summary>
        /// Called for every simple and complex object written. It advances the database count and
        /// raises AccuracyLost once the count comes within 1% of the padded total. When record file
        /// syncing is on, it also queues record and markup files for download.
        /// </summary>
        void ObjectWritten(object sender, WriterObjectEventArgs args)
        {
            // Add 1% buffer just in case actual object count is greater than provided object count.
            if (_syncCounts.DbTranCount > (_syncCounts.DbTranTotal - _syncCounts.DbTran1PercentOfTotal))
            {
                // Example: with 2,000 expected objects the padded total is 2,020, so this fires
                // once the count passes 2,000.
                OnAccuracyLost(this);

                if (!_lostSyncProgressAccuracy)
                {
                    // Asynchronously get a correct object count from the server.
                    var request = new SyncStateRequest()
                    {
                        Credentials = GetCredentials(),
                        Delta = 0,
                        ProjectID = _currentProjectID,
                        ProtocolVersion = ProtocolVersion
                    };
                            
                    // The corrected count from a Delta 0 state request replaces the total
                    // directly, without the 1% padding.
                    _api.GetSyncStateAsync(request, (obj) =>
                    {
                        _syncCounts.DbTranTotal = obj.Response.ObjectCount;
                    });

                    // Only request a corrected count once.
                    _lostSyncProgressAccuracy = true;
                }
            }

            _syncCounts.DbTranCount += (decimal)1.5;

            _progressThrottle.InvokeActionIfAtTriggerPoint(UpdateProgress);

            if (DownloadRecordFiles || ResyncRecordFiles)
            {
                var attachment = args.Object as IFileAttachment;

                // Files are only queued here. The downloader is started later, in ApiCallBack,
                // after the database stage has finished.
                if (attachment is RecordFile || attachment is MarkupFile)
                {
                    _attachmentDownloader.Enqueue(attachment);
                    _syncCounts.RecordFileTotal++;
                }

                _progressThrottle.InvokeActionIfAtTriggerPoint(UpdateProgress);
            }
        }

        void OnAttachmentDownloaded(object sender, AttachmentDownloadedEventArgs args)
        {
            // Plans, record files and markup files have their own counters; any other attachment
            // type counts as an asset.
            if (args.AttachmentType == typeof(Plan))
            {
                _syncCounts.PlanCount++;
            }
            else if (args.AttachmentType == typeof(RecordFile) || args.AttachmentType == typeof(MarkupFile))
            {
                _syncCounts.RecordFileCount++;
            }
            else 
            {
                _syncCounts.AssetCount++;
            }

            UpdateProgress();
        }

        /// <summary>
        /// Adapts the complex writer's event so complex objects share the same progress and
        /// file-queueing logic as simple ones.
        /// </summary>
        void ComplexObjectWritten(object writtenObject)
        {
            ObjectWritten(this, new WriterObjectEventArgs(writtenObject));
        }

        #endregion

        /// <summary>
        /// With ForceFileDownloads every plan is returned; otherwise only plans whose file is
        /// absent from the file store.
        /// </summary>
        public IEnumerable<Plan> GetMissingPlansForProject(int sqliteProjectID)
        {
            var validPlans = _attachmentRepo.GetAllPlansForProject(sqliteProjectID);

            if (!ForceFileDownloads)
            {
                return FilterOutDownloadedAttachments(validPlans);
            }
            return validPlans;
        }

        /// <summary>
        /// Same filtering for a plan list the caller has already narrowed, as ApiCallBack does with
        /// the viewable plans.
        /// </summary>
        public IEnumerable<Plan> GetMissingPlansForProject(IEnumerable<Plan> plans)
        {
            if (!ForceFileDownloads)
            {
                return FilterOutDownloadedAttachments(plans);
            }
            return plans;
        }

        /// <summary>
        /// Assets here are the project's signatures, filtered the same way as plans.
        /// </summary>
        public IEnumerable<IFileAttachment> GetMissingAssetsForProject(int sqliteInternalProjectID)
        {
            var signatures = _attachmentRepo.GetAllSignaturesForProject(sqliteInternalProjectID);

            if(!ForceFileDownloads)
            {
                return FilterOutDownloadedAttachments(signatures);
            }
            return signatures;
        }

        /// <summary>
        /// Lazy iterator: the file store is checked when the result is enumerated, and again on
        /// each enumeration. ApiCallBack calls ToList, so each of its lists reflects a single
        /// check.
        /// </summary>
        public IEnumerable<T> FilterOutDownloadedAttachments<T>(IEnumerable<T> attachments)
            where T : IFileAttachment
        {
            foreach (var attachment in attachments)
            {
                if (!_fileStore.Exists(attachment.StorageKey))
                {
                    yield return attachment;
                }
            }
        }

        /// <summary>
        /// Hands the database maintenance to the user database service.
        /// </summary>
        public void VacummAndReindexDatabase()
        {
            _userDatabaseService.VacuumAndReindex();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Built fresh for every request from the session's device token and the current profile's
        /// authentication token.
        /// </summary>
        Credentials GetCredentials()
        {
            return new Credentials
            {
                DeviceToken = _session.DeviceToken,
                AuthenticationToken = _session.CurrentProfile.AuthenticationToken
            };
        }

        /// <summary>
        /// Central failure path. For exactly OutOfMemoryException or IOException it first raises
        /// ErrorEncountered with a device-level message. In every case it then marks the error
        /// state, stops the downloader and the queue, reports to the error handler, re-enables the
        /// idle timer and raises ErrorEncountered with the given message. Those two exception types
        /// therefore produce two events.
        /// </summary>
        void HandleError(string message, Exception exception = null)
        {
            if (exception != null && ErrorEncountered != null)
            {
                // The type is compared exactly, so subclasses of these exceptions get only the
                // general event.
                if (exception.GetType() == typeof(OutOfMemoryException))
                {
                    ErrorEncountered(this, new SyncErrorEventArgs
                    {
                        Message = "Device has run out of usable memory.",
                        Exception = exception
                    });
                }
                else if (exception.GetType() == typeof(IOException))
                {
                    ErrorEncountered(this, new SyncErrorEventArgs
                    {
                        Message = "Device has run out of usable storage space or can no longer access storage.",
                        Exception = exception
                    });
                }
            }

            // set error state so that the next ObjectProcessingQueueStopped writes nothing to the db
            _errorState = true;
            _attachmentDownloader.ErrorState = true;

            // Both flags are already set, so if stopping the downloader raises Stopped,
            // FinishSyncSession returns without raising Finished.
            _attachmentDownloader.ForceStop();
            _threadQueue.ForceStop();
            _threadQueue.Clear();
            _errorHandler.HandleSyncError(
                message, 
                exception,
                null,
                LoggerConstants.SyncTags, 
                LoggerConstants.SyncBreadcrumbs);

            // Balances the Disable in Start, so the idle timer is back on after a failed sync.
            _idleTimer.Enable();

            if (ErrorEncountered != null)
                ErrorEncountered(this, new SyncErrorEventArgs
                {
                    Message = message,
                    Exception = exception
                });
        }

        void UpdatePlansCounts(int planTotalCount, int missingPlansCount)
        {
            _syncCounts.PlanTotal = planTotalCount;
            _syncCounts.PlanCount = _syncCounts.PlanTotal - missingPlansCount;
        }
            
        /// <summary>
        /// The total is every signature for the project; the count is those already on disk.
        /// Example: 30 signatures with 4 missing give AssetTotal 30 and AssetCount 26.
        /// </summary>
        void UpdateAssetsCount()
        {
            _syncCounts.AssetTotal = _attachmentRepo.CountSignaturesForProject(_session.CurrentProject.ID);
            var missingAssets = GetMissingAssetsForProject(_session.CurrentProject.ID).Count();
            _syncCounts.AssetCount = _syncCounts.AssetTotal - missingAssets;
        }

        void EnqueuePlansDownload(List<Plan> plans)
        {
            foreach (var plan in plans)
            {
                _attachmentDownloader.Enqueue(plan);
            }
        }

        void EnqueueAssetsDownload(List<IFileAttachment> assets)
        {
            foreach (var asset in assets)
            {
                _attachmentDownloader.Enqueue(asset);
            }
        }

        /// <summary>
        /// Checks the server's sync state and sizes the database progress counts. It then opens the
        /// writer session on the current connection before the first stream starts, so ProcessBytes
        /// always writes into an open session.
        /// </summary>
        void SyncStateReceived(ApiResult<SyncStateResult> result)
        {
            _syncStageText = "Syncing Database...";
            if (result.ConnectionState != ApiConnectionState.Success)
            {
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                    new List<string>
                    {
                        $"Error (network) performing database sync for {_syncState?.ObjectCount} objects.",
                        result?.ConnectionState.ToString()
                    },
                    LoggerLevel.Error,
                    "Download Sync");

                HandleError(result.ErrorMessage);
                return;
            }

            // A successful connection can still refuse this client's protocol version; that ends
            // the sync before any session is opened.
            if (result.Response.State == ResponseState.ClientOutOfDate)
            {
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                    new List<string>
                    {
                        $"Error performing database sync for {_syncState?.ObjectCount} objects.", 
                        $"Protocol version is invalid: {ProtocolVersion}"
                    },
                    LoggerLevel.Error,
                    "Download Sync");

                HandleError($"The server does not support this client's protocol version ({ProtocolVersion}) - please upgrade your client.");
                return;
            }

            _syncState = result.Response;

            // The total is padded by 1% of the server count. Example: 2,000 objects give a 1%
            // value of 20 and a total of 2,020.
            _syncCounts.DbTran1PercentOfTotal = _syncState.ObjectCount / 100;
            _syncCounts.DbTranTotal = _syncState.ObjectCount + _syncCounts.DbTran1PercentOfTotal;
            _syncCounts.DbTranCount = 0;
            _syncCounts.DisplayCounts = true;
            _syncCounts.DbTranCountsRetrieved = true;
            _syncCounts.DbTranStartTime = DateTime.Now;
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                _syncStageText,
                LoggerLevel.Info,
                "Download Sync");

            if (Progress != null)
                UpdateProgress();

            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(
                new List<string>
                {
                    $"Beginning sync session from position {_highestSyncDelta}.",
                    $"{_syncState?.ObjectCount} objects to sync."
                },
                LoggerLevel.Info,
                "Download Sync");

            // The session must be open before BeginObjectStream, because objects can arrive in
            // ProcessBytes as soon as the stream is processing.
            _writer.BeginSession(_userDatabaseService.CurrentDbConnection);
            BeginObjectStream();
        }
        #endregion
    }
}
