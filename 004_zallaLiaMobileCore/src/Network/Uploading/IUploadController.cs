/*
 * Uploads queued records and reports errors, per-record progress, sync progress and completion
 * through delegate types nested in UploadController. Records arrive as a dictionary, so each
 * Record appears at most once per call, paired with its associated records.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.Network.Uploading
{
    public interface IUploadController
    {
        event UploadController.ErrorEvent ErrorEncountered;
        event UploadController.RecordProgressEvent RecordProgress;
        event UploadController.SyncProgressEvent SyncProgress;
        event UploadController.FinishedEvent Finished;

        void EnqueueUpload(Dictionary<Record, List<RecordAssiciationViewModel>> records);
        void Start();
    }
}
