/*
 * Resets the sync delta and syncs again, reporting through the same error, progress and finished
 * delegate types that ISyncController uses.
 */
using System;

using zallaLia.Mobile.Core.Network.ObjectStreaming;

namespace zallaLia.Mobile.Core.Services
{
    public interface IProjectResynchroniser
    {
        void ResetSyncDeltaAndSync();

        event SyncErrorEvent ErrorEncountered;
        event SyncProgressEvent Progress;
        event SyncFinishedEvent Finished;
    }
}
