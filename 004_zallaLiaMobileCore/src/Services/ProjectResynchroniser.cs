/*
 * Restarts synchronisation of the current project from scratch by zeroing its sync delta and then
 * starting the sync controller. File downloads are forced for any sync started through this class.
 * Its three events pass subscriptions straight to the controller's events, so the controller
 * itself raises them.
 */
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Network.ObjectStreaming;

namespace zallaLia.Mobile.Core.Services
{
    internal class ProjectResynchroniser : IProjectResynchroniser
    {
        private readonly ISessionContext _sessionContext;
        private readonly IDataContext _dataContext;
        private readonly ISyncController _syncController;

        public ProjectResynchroniser(ISessionContext sessionContext, IDataContext dataContext, ISyncController syncController)
        {
            _sessionContext = sessionContext;
            _dataContext = dataContext;
            _syncController = syncController;
            // This is set once here, so every sync started through this instance forces file
            // downloads.
            _syncController.ForceFileDownloads = true;
        }

        public event SyncErrorEvent ErrorEncountered
        {
            add { _syncController.ErrorEncountered += value; }
            remove { _syncController.ErrorEncountered -= value; }
        }

        public event SyncProgressEvent Progress
        {
            add { _syncController.Progress += value; }
            remove { _syncController.Progress -= value; }
        }

        public event SyncFinishedEvent Finished
        {
            add { _syncController.Finished += value; }
            remove { _syncController.Finished -= value; }
        }

        public void ResetSyncDeltaAndSync()
        {
            // The delta is zeroed in both the database row and the in-memory current project, so
            // the two agree before the controller starts.
            _dataContext.UserDatabaseConnection.Execute("UPDATE Project SET SyncDelta = 0 WHERE Project.ID = ?", _sessionContext.CurrentProject.ID);
            _sessionContext.CurrentProject.SyncDelta = 0;
            _syncController.ResyncRecordFiles = true;
            _syncController.Start();
        }
    }
}
