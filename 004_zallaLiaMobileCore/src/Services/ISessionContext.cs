/*
 * Declares the state an implementation shares across the session: the current project, profile and
 * user, the version-check flags and app version strings, connectivity and the offline choice, and
 * the app type. Remote workflow contexts are set and cleared by a string key, and plan zoom
 * coordinates are keyed by plan ID, so a caller must reuse the same key or ID to read back what it
 * stored. CurrentUser has no setter, and LoadCurrentUser is the declared member that names loading
 * it.
 */
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.ViewModels.Plans;
using zallaLia.Mobile.Core.ViewModels.ProgressSchedules;

namespace zallaLia.Mobile.Core.Services
{
    public interface ISessionContext
    {
        Project CurrentProject { get; set; }
        UserProfile CurrentProfile { get; set; }
        void InitializeConfigurationStore();
        string DeviceToken { get; }
        RemoteWorkflowContext GetRemoteWorkflowContext(string key);
        void SetWorkflowContext(RemoteWorkflowContext context);
        void ClearWorkflowContext(string key);
        bool HasCompletedLatestVersionCheck { get; set; }
        bool HasConfirmedVersion { get; set; }
        string CurrentDeviceAppVersion { get; set; }
        string CurrentStoreAppVersion { get; set; }
        bool HasInternetConnection { get; }
        bool WorkOffline { get; set; }
        ProjectUser CurrentUser { get; }
        void SetZoomCoordinatesForPlan(int planID, ZoomCoordinates coordinates);
        ZoomCoordinates GetZoomCoordinatesForPlan(int planID);
        void LoadCurrentUser();
        bool FormFieldWorkflowInProgress { get; }
        FormFieldWorkflowInformation FormFieldWorkflowInformation { get; }
        void SetFormFieldWorkflowInProgress(RemoteWorkflowContext formFieldWorkflowContext, int workflowFormFieldID);
        void SetFormFieldWorkflowEnded(string formFieldWorkflowIdentifier);
        void SaveLastSyncDate();
        AppType AppType { get; }
        void SetAppType(AppType variant);
    }
}
