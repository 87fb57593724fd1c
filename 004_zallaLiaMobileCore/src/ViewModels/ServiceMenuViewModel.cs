using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Newtonsoft.Json;
using zallaLia.Mobile.Core.Data.Connections;
using zallaLia.Mobile.Core.Network;
using zallaLia.Mobile.Core.RemoteApi;
using zallaLia.Mobile.Core.RemoteApi.Uploading;
using zallaLia.Mobile.Core.RemoteApi.Uploading.Deprecated;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.UI;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// Support menu: shows the server's debug state (whether the menu is enabled and the patch
    /// files on offer) and uploads the current database as debug data. Leaving it asks the screen
    /// underneath to refresh.
    /// </summary>
    public class ServiceMenuViewModel : ViewModel
    {
        private readonly IRemoteApi _remoteApi;
        private readonly ISessionContext _session;
        private readonly IUserDatabaseManager _databaseManager;
        private readonly IAlertDispatcher _alertDispatcher;
        private readonly IMvxMessenger _messenger;
        private readonly IAppLoggerService _appLoggerService;
        private bool _serviceMenuEnabled;
        private List<DebugPatchFile> _availableFiles = new List<DebugPatchFile>();

        public ServiceMenuViewModel(IRemoteApi remoteApi, ISessionContext session, IUserDatabaseManager databaseManager,
            IAlertDispatcher alertDispatcher, IMvxMessenger messenger, IAppLoggerService appLoggerService)
        {
            _remoteApi = remoteApi;
            _session = session;
            _databaseManager = databaseManager;
            _alertDispatcher = alertDispatcher;
            _messenger = messenger;
            _appLoggerService = appLoggerService;
        }

        public bool ServiceMenuEnabled
        {
            get { return _serviceMenuEnabled; }
            private set
            {
                _serviceMenuEnabled = value;
                RaisePropertyChanged(() => ServiceMenuEnabled);
            }
        }

        public List<DebugPatchFile> AvailableFiles
        {
            get { return _availableFiles; }
            private set
            {
                _availableFiles = value;
                RaisePropertyChanged(() => AvailableFiles);
            }
        }

        public ICommand UploadDebugDataCommand => new MvxCommand(UploadDebugData);

        public override void Start()
        {
            LoadDebugState();
        }

        /// <summary>
        /// A failed request leaves the menu disabled with no files; a disabled menu offers no files.
        /// </summary>
        public void LoadDebugState()
        {
            _remoteApi.GetDebugState(result =>
            {
                // Any connection state other than Success is treated like a missing response, so
                // both properties fall back to their defaults below.
                var state = result.ConnectionState == ConnectionState.Success ? result.Response : null;
                ServiceMenuEnabled = state?.ServiceMenuEnabled ?? false;
                // An enabled state whose AvailableFiles is null still yields an empty list, never
                // null.
                AvailableFiles = (ServiceMenuEnabled ? state.AvailableFiles : null) ?? new List<DebugPatchFile>();
            });
        }

        private void UploadDebugData()
        {
            // Connection may be null when no database is open; path is then null and the alert
            // below is shown.
            var path = _databaseManager.Connection?.DatabasePath;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                _alertDispatcher.DisplayAlert("There is no database to upload.", "Service Menu");
                return;
            }

            // Only the file name travels in FileData as JSON; the database contents go in the
            // stream. ProjectID is 0 when no project is selected.
            var request = new FileRequest
            {
                Credentials = new Credentials
                {
                    DeviceToken = _session.DeviceToken,
                    AuthenticationToken = _session.CurrentProfile.AuthenticationToken,
                    AppType = (int)_session.AppType
                },
                UploadType = FileType.DebugData,
                FileData = JsonConvert.SerializeObject(new DebugFileData { Filename = Path.GetFileName(path) }),
                ProjectID = _session.CurrentProject?.ProjectID ?? 0
            };

            // FileShare.ReadWrite lets this handle open the file even while another handle, such
            // as the app's own connection, has it open for writing.
            var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _remoteApi.SyncAttachment(stream, request, response =>
            {
                // The stream stays open until the response callback, which disposes it before
                // logging and alerting; the upload reads from it in the meantime.
                stream.Dispose();
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Service Menu - debug data upload: {response.UploadSuccessful} {response.ErrorMessage}", LoggerLevel.Info, "System");
                _alertDispatcher.DisplayAlert(response.UploadSuccessful ? "Debug data uploaded." : $"Debug data upload failed: {response.ErrorMessage}", "Service Menu");
            });
        }

        public void RefreshParent()
        {
            // Publishes with this instance as the sender; what refreshing means is left to
            // whichever screen subscribes to ServiceMenuMessage.
            _messenger.Publish(new ServiceMenuMessage(this, true));
        }

        public void Close()
        {
            Close(this);
        }

        public override void OnViewDidAppear()
        {
            // The view lifecycle overrides only leave log breadcrumbs and change no state.
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Service Menu View - Show", LoggerLevel.Info, "System");
        }

        public override void OnViewDidDisappear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Service Menu View - Hide", LoggerLevel.Info, "System");
        }
    }
}
