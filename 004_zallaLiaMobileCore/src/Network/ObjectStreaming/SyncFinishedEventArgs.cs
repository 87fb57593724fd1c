/*
 * Event data raised when a sync finishes, holding the controller that ran it and the final
 * progress counts, both read-only from outside.
 */
namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class SyncFinishedEventArgs
    {
        public SyncProgressCounts SyncCounts { get; private set; }
        public ISyncController SyncController { get; private set; }

        public SyncFinishedEventArgs(ISyncController syncController, SyncProgressCounts syncCounts)
        {
            SyncCounts = syncCounts;
            SyncController = syncController;
        }
    }
}
