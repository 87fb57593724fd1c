/*
 * Runs a sync and reports errors, progress and completion through sender-and-args events, plus
 * AccuracyLost through a plain EventHandler. Settable flags choose forced file downloads,
 * record-file download and resync, and forced profile database sync, and ProtocolVersion is
 * read-only. It can also vacuum and reindex the database.
 */
using System;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public delegate void SyncProgressEvent(object sender, SyncProgressEventArgs args);
    public delegate void SyncFinishedEvent(object sender, SyncFinishedEventArgs args);
    public delegate void SyncErrorEvent(object sender, SyncErrorEventArgs args);

    public interface ISyncController
    {
        void Start();
        void VacummAndReindexDatabase();
        event SyncErrorEvent ErrorEncountered;
        event SyncProgressEvent Progress;
        event SyncFinishedEvent Finished;
        int ProtocolVersion { get; }
        bool ForceFileDownloads { get; set; }
        bool DownloadRecordFiles { get; set; }
        bool ResyncRecordFiles { get; set; }
        
        bool ForceProfileDbSync { get; set; }

        event EventHandler AccuracyLost;
    }
}
