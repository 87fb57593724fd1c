/*
 * Keeps the app's per-session state in memory. That state covers the current project, profile and
 * project user, workflow contexts keyed by identifier, a stack of nested form-field workflows, and
 * the last zoom per plan. Setting CurrentProfile switches the active user database and raises a
 * login or logout event. LoadCurrentUser then reads the project user through that database, so
 * CurrentProfile and CurrentProject must both be set first. The device token lives in the
 * configuration store, and InitializeConfigurationStore creates it once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.Plugins.Network.Reachability;
using Gravity.DomainEvents;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.DomainEvents.User;
using zallaLia.Mobile.Core.Errors;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.Extensions;

namespace zallaLia.Mobile.Core.Services
{
    internal class SessionContext : ISessionContext
    {
        private readonly IConfiguration _configurationManager;
        private readonly IMvxReachability _reachability;
        private readonly IDataContext _dataContext;
        private readonly IRoleWriteableService _roleWriteableService;
        private readonly IEventDispatcher _eventDispatcher;
        /// <summary>
        /// Last zoom per plan ID, written by SetZoomCoordinatesForPlan and read back by
        /// GetZoomCoordinatesForPlan.
        /// </summary>
        private readonly Dictionary<int, ZoomCoordinates> _lastZoomCoordinates;
        private readonly Dictionary<string, RemoteWorkflowContext> _workflowContexts;
        /// <summary>
        /// Used as a stack, where the last entry is the current form-field workflow. Each
        /// ParentIdentifier appears at most once in it.
        /// </summary>
        private readonly List<FormFieldWorkflowWrapper> _formFieldWorkflowContexts;

        public SessionContext(IConfiguration configurationManager, IRepository<Project> projectRepo, IMvxReachability reachability, IDataContext dataContext, IRoleWriteableService roleWriteableService, IEventDispatcher eventDispatcher)
        {
            _configurationManager = configurationManager;
            _reachability = reachability;
            _dataContext = dataContext;
            _roleWriteableService = roleWriteableService;
            _eventDispatcher = eventDispatcher;
            _lastZoomCoordinates = new Dictionary<int, ZoomCoordinates>();
            _workflowContexts = new Dictionary<string, RemoteWorkflowContext>();
            _formFieldWorkflowContexts = new List<FormFieldWorkflowWrapper>();
        }

        /// <summary>
        /// Creates the device token only when none is stored, so repeated calls keep the first GUID
        /// and DeviceToken returns the same value each time.
        /// </summary>
        public void InitializeConfigurationStore()
        {
            if (_configurationManager.GetValue(ConfigurationKey.DeviceToken) == null)
            {
                _configurationManager.SetValue(ConfigurationKey.DeviceToken, Guid.NewGuid().ToString());
            }
        }

        public bool HasCompletedLatestVersionCheck { get; set; }

        public bool HasConfirmedVersion { get; set; }

        public string CurrentDeviceAppVersion { get; set; }

        public string CurrentStoreAppVersion { get; set; }

        private Project _currentProject;
        
        public Project CurrentProject
        {
            get
            {
                return _currentProject;
            }
            set
            {
                _currentProject = value; 
                // Mirrored into ErrorInfoContainer.CurrentProject on every set, including when the
                // value is null.
                ErrorInfoContainer.CurrentProject = value;
            }
        }

        private UserProfile _currentProfile;

        public UserProfile CurrentProfile
        {
            get
            {
                return _currentProfile;
            }
            set
            {
                _currentProfile = value;

                // The user database connection is switched before either event is raised. A null
                // profile raises UserLoggedOut; any other value raises UserLoggedIn carrying that
                // profile.
                _dataContext.SetActiveUserDatabaseConnection(_currentProfile);

                if (value == null)
                {
                    _eventDispatcher.Raise(new UserLoggedOut());
                }
                else
                {
                    _eventDispatcher.Raise(new UserLoggedIn() { User = value });
                }
            }
        }

        public string DeviceToken
        {
            get { return _configurationManager.GetValue(ConfigurationKey.DeviceToken); }
        }

        /// <summary>
        /// Returns null for an unknown key. A null key throws from the dictionary lookup.
        /// </summary>
        public RemoteWorkflowContext GetRemoteWorkflowContext(string key)
        {
            if (_workflowContexts.ContainsKey(key))
            {
                return _workflowContexts[key];
            }
            return null;   
        }

        public void SetWorkflowContext(RemoteWorkflowContext context)
        {
            if (context == null)
            {
                throw new ArgumentException("Context cannot be null!", "context");
            }

            // Keyed by the context's UniqueIdentifier, so storing a second context with the same
            // identifier replaces the first.
            _workflowContexts[context.UniqueIdentifier] = context;
        }

        /// <summary>
        /// Removing a key that is absent changes nothing.
        /// </summary>
        public void ClearWorkflowContext(string key)
        {
            _workflowContexts.Remove(key);
        }

        public bool HasInternetConnection
        {
            get
            {
                // Checked on every read; the result is not cached.
                return _reachability.IsHostReachable("sync-server.example");
            }
        }

        public bool WorkOffline { get; set; }

        public ProjectUser CurrentUser { get; private set; }

        /// <summary>
        /// Reloads the project user first so the timestamp goes onto a freshly read row. Nothing is
        /// written when no user matches or WorkOffline is set. The stored time is local time from
        /// DateTime.Now.
        /// </summary>
        public void SaveLastSyncDate()
        {
            LoadCurrentUser();
            if (CurrentUser != null && !WorkOffline)
            {
                CurrentUser.LastSynced = DateTime.Now;
                _dataContext.UserDatabaseConnection.Update(CurrentUser);
            }
        }


        public AppType AppType { get; private set; }

        public void SetAppType(AppType variant)
        {
            AppType = variant;
        }

        /// <summary>
        /// Dereferences CurrentProfile and CurrentProject, so both must be set before calling. It
        /// matches the project owned by the profile with the current project's ID, where the
        /// project user's UserSyncID equals the profile's UserID. The first match wins. No match
        /// leaves CurrentUser null with no roles loaded.
        /// </summary>
        public void LoadCurrentUser()
        {
            var currentUsers = _dataContext.UserDatabaseConnection.Query<ProjectUser>(@"
                SELECT ProjectUser.*
                FROM ProjectUser
                JOIN Project ON ProjectUser.ProjectID = Project.ID
                WHERE Project.UserProfileID = ?
                AND Project.ID = ?
                AND ProjectUser.UserSyncID = ?;
            ", CurrentProfile.ID, CurrentProject.ID, CurrentProfile.UserID).ToList();

            CurrentUser = currentUsers.FirstOrDefault();

            if (CurrentUser != null)
            {
                // Roles are attached to the user object, and the role service then fills its
                // cached role data for the same user ID.
                CurrentUser.Roles = _dataContext.UserDatabaseConnection.Query<Data.Roles.ProjectUserRole>("SELECT * FROM ProjectUserRole WHERE ProjectUserID = ?", CurrentUser.ID);
                _roleWriteableService.FillCurrentUserCachedRoleData(CurrentUser.ID);
            }
        }

        private class FormFieldWorkflowWrapper
        {
            public string ParentIdentifier { get; set; }
            public int FormFieldID { get; set; }
            public RemoteWorkflowContext RemoteWorkflowContext { get; set; }
        }

        public bool FormFieldWorkflowInProgress
        {
            get { return _formFieldWorkflowContexts.Some(); }
        }

        public FormFieldWorkflowInformation FormFieldWorkflowInformation
        {
            get
            {
                // Returns null when Some() reports no entries. Otherwise it reports the most
                // recently added form-field workflow.
                if (!_formFieldWorkflowContexts.Some())
                {
                    return null;
                }

                var ffw = _formFieldWorkflowContexts[_formFieldWorkflowContexts.Count - 1];

                return new FormFieldWorkflowInformation()
                {
                    FormFieldID = ffw.FormFieldID,
                    ParentIdentifier = ffw.ParentIdentifier,
                };
            }
        }

        public void SetFormFieldWorkflowInProgress(RemoteWorkflowContext formFieldWorkflowContext, int workflowFormFieldID)
        {
            // Throws when a workflow with the same UniqueIdentifier is already in progress, which
            // keeps identifiers unique in the list.
            if (_formFieldWorkflowContexts.Any(ffw => ffw.ParentIdentifier == formFieldWorkflowContext.UniqueIdentifier))
            {
                throw new InvalidOperationException();
            }

            _formFieldWorkflowContexts.Add(new FormFieldWorkflowWrapper()
                {
                    FormFieldID = workflowFormFieldID,
                    ParentIdentifier = formFieldWorkflowContext.UniqueIdentifier,
                    RemoteWorkflowContext = formFieldWorkflowContext,
                });
        }

        public void SetFormFieldWorkflowEnded(string formFieldWorkflowIdentifier)
        {
            // Finds the entry by identifier, so any entry can be removed, not only the last one.
            // When nothing matches, SingleOrDefault yields null and removing null changes nothing.
            var ffw2Remove = _formFieldWorkflowContexts.SingleOrDefault(i => i.ParentIdentifier == formFieldWorkflowIdentifier);
            _formFieldWorkflowContexts.Remove(ffw2Remove);
        }

        /// <summary>
        /// Adds the coordinates or overwrites those already stored for the plan.
        /// </summary>
        public void SetZoomCoordinatesForPlan(int planID, ZoomCoordinates coordinates)
        {
            if (_lastZoomCoordinates.ContainsKey(planID))
            {
                _lastZoomCoordinates[planID] = coordinates;
            }
            else
            {
                _lastZoomCoordinates.Add(planID, coordinates);
            }
        }

        /// <summary>
        /// Returns null when no coordinates were stored for this plan.
        /// </summary>
        public ZoomCoordinates GetZoomCoordinatesForPlan(int planID)
        {
            if (_lastZoomCoordinates.ContainsKey(planID))
            {
                return _lastZoomCoordinates[planID];
            }

            return null;
        }

    }
}
