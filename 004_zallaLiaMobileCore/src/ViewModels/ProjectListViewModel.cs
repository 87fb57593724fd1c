using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.UI;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// The signed-in profile's projects. Shown as a screen it lists the stored projects and
    /// refreshes them from the server; choosing a project runs its first sync, or rebuilds the
    /// caches of a project already on the device. Built as a child of the project screen it
    /// touches nothing until shown, because listing switches to the profile database.
    /// </summary>
    public class ProjectListViewModel : ViewModel
    {
        private readonly ISessionContext _session;
        private readonly IUserDatabaseService _userDatabaseService;
        private readonly IAlertDispatcher _alertDispatcher;
        private readonly IAppLoggerService _appLoggerService;
        private List<Project> _projects = new List<Project>();
        private bool _isRefreshing;

        public ProjectListViewModel(ISessionContext session, IUserDatabaseService userDatabaseService, IAlertDispatcher alertDispatcher, IAppLoggerService appLoggerService)
        {
            _session = session;
            _userDatabaseService = userDatabaseService;
            _alertDispatcher = alertDispatcher;
            _appLoggerService = appLoggerService;
        }

        public List<Project> Projects
        {
            get { return _projects; }
            private set
            {
                _projects = value;
                RaisePropertyChanged(() => Projects);
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            private set
            {
                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        public ICommand RefreshCommand => new MvxCommand(RefreshFromServer);

        public ICommand SelectProjectCommand => new MvxCommand<Project>(ChooseProject);

        public override void Start()
        {
            LoadProjects();
            RefreshFromServer();
        }

        /// <summary>
        /// Offline the stored list stays as it is. A failed refresh keeps the stored list too.
        /// </summary>
        public void RefreshFromServer()
        {
            if (IsRefreshing || !_session.HasInternetConnection || _session.WorkOffline)
                return;

            IsRefreshing = true;
            _userDatabaseService.UpdateAvailableProjectsAsync(success =>
            {
                LoadProjects();
                IsRefreshing = false;
                if (!success)
                    _alertDispatcher.DisplayAlert("The project list could not be refreshed from the server.", "Projects");
            });
        }

        /// <summary>
        /// A project never synced on this device (no delta, no data in the profile database and
        /// no project database) gets its first sync; any other is opened after its caches are
        /// rebuilt.
        /// </summary>
        public void ChooseProject(Project project)
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Project List View - project chosen: {project.ProjectID}", LoggerLevel.Info, "System");
            _session.CurrentProject = project;

            if (project.SyncDelta == 0
                && !_userDatabaseService.ProjectHasBeenSyncedInProfileDb(project.ID)
                && !_userDatabaseService.ProjectDatabaseExists(project.ProjectID))
            {
                ShowViewModel<InitialSyncViewModel>();
                return;
            }

            _userDatabaseService.SwitchToDatabaseContainingProjectData(project.ProjectID);
            _session.LoadCurrentUser();
            ShowViewModel<CacheConstructionViewModel>();
        }

        private void LoadProjects()
        {
            Projects = _userDatabaseService.GetAllProjectsForCurrentUser()
                .Where(project => !project.IsArchived)
                .OrderBy(project => project.Name)
                .ToList();
        }

        public void Close()
        {
            Close(this);
        }
    }
}
