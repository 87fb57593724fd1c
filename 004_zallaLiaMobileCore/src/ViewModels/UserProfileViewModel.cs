/*
 * Backs one saved user profile in a profile list. It unlocks the profile by PIN, deletes it, or
 * resets its PIN. Each flow is a chain of prompts, where the callback of one prompt shows the
 * next. Profile must be assigned before any command or method runs, because UserDatabaseKey and
 * every query use its ID. Methods that read projects first switch the shared database manager to
 * the right database, since the repositories read whichever database is active.
 */
using System;
using System.Linq;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Network;
using zallaLia.Mobile.Core.Network.Shared;
using zallaLia.Mobile.Core.RemoteApi.Enrolement;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.UI;
using System.Windows.Input;
using zallaLia.Mobile.Core.Data.Connections;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.ViewModels.MenuActions;


namespace zallaLia.Mobile.Core.ViewModels
{
    public class UserProfileViewModel : MvxViewModel
    {
        private readonly IAlertDispatcher _alertDispatcher;
        private readonly ISessionContext _session;
        private readonly IRepository<UserProfile> _profileRepo;
        /// <summary>
        /// Set by the public DeleteProfile and told to refresh all properties once the delete flow
        /// finishes. It may be null.
        /// </summary>
        private UserProfileDeleteViewModel _userProfileDeleteViewModel;
        private readonly IRemoteApi _remoteApi;
        private readonly IUserDatabaseManager _databaseManager;
        private readonly IRecordRepository _recordRepo;
        private readonly IRecordService _recordService;
        private readonly IRepository<Project> _projectRepo;

        public UserProfileViewModel(
            IAlertDispatcher alertDispatcher,
            ISessionContext session,
            IRepository<UserProfile> profileRepo,
            IRemoteApi remoteApi,
            IRecordRepository recordRepo,
            IRecordService recordService,
            IUserDatabaseManager databaseManager,
            IRepository<Project> projectRepo)
        {
            _alertDispatcher = alertDispatcher;
            _session = session;
            _profileRepo = profileRepo;
            _remoteApi = remoteApi;
            _recordRepo = recordRepo;
            _recordService = recordService;
            _databaseManager = databaseManager;
            _projectRepo = projectRepo;
        }

        string _fullName;
        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; RaisePropertyChanged(() => FullName); }
        }

        string _emailAddress;
        public string EmailAddress
        {
            get { return _emailAddress; }
            set {
                _emailAddress = value;
                RaisePropertyChanged(() => EmailAddress);
                // ServerNameAndEmail is derived from this field, so bindings to it are refreshed
                // too.
                RaisePropertyChanged(() => ServerNameAndEmail);
            }
        }

        string _serverName;
        public string ServerName
        {
            get { return _serverName; }
            set
            {
                _serverName = value;
                RaisePropertyChanged(() => ServerName);
                RaisePropertyChanged(() => ServerNameAndEmail);
            }
        }

        /// <summary>
        /// For example, server "s1" and email "a@b" give "s1 / a@b". A null part becomes an empty
        /// string.
        /// </summary>
        public string ServerNameAndEmail => _serverName + " / " + _emailAddress;

        public ICommand LoadProfileCommand
        {
            get
            {
                // A new command is created on every read, and it only opens the PIN prompt.
                return new MvxCommand(DisplayPinPrompt);
            }
        }

        public void DeleteProfile(UserProfileDeleteViewModel viewModelProfiles)
        {
            _userProfileDeleteViewModel = viewModelProfiles;
            ChoseOption();
        }
       
        private void ChoseOption()
        {
            // In this prompt, submitting starts deletion and cancelling starts the PIN reset, so
            // cancelling does not simply dismiss it.
            var prompt = new Prompt
            {
                Message = "Choose an Option",
                Type = PromptType.AccountManagment,
                SubmittedAction = StartDeleteProfile,
                CancelledAction = StartResetPin
            };
            _alertDispatcher.DisplayPrompt(prompt);
        }
        private void StartDeleteProfile(PromptResult result)
        {
            var prompt = new Prompt
            {
                Message = "Are you sure you want to delete this profile?",
                Type = PromptType.Confirm,
                SubmittedAction = DeleteProfile
            };
            _alertDispatcher.DisplayPrompt(prompt);
        }

        private void DeleteProfile(PromptResult result)
        {
            // The profile-list refresh below runs even when DeleteProjectProfile returned early
            // because of outstanding changes.
            DeleteProjectProfile();
            _userProfileDeleteViewModel?.RaiseAllPropertiesChanged();
        }

        //PIN RESET
        private void StartResetPin(PromptResult result)
        {
            var prompt = new Prompt
            {
                Message = "Enter Password to Proceed",
                Type = PromptType.PasswordInput,
                SubmittedAction = CheckPassowrd
            };
            _alertDispatcher.DisplayPrompt(prompt);
        }

        private void CheckPassowrd(PromptResult result)
        {
            var profile = Profile;
            var request = new UserAuthenticationRequest()
            {
                DeviceToken = _session.DeviceToken,
                EmailAddress = profile.EmailAddress,
                Password = result.StringState
            };
            // The result arrives in a callback. Only a non-null response with Success set leads to
            // the new PIN prompt. A null response or a failure shows the alert.
            _remoteApi.AuthenticateUser(request, profile.ServerName, apiResult =>
            {
                if (apiResult.Response != null && apiResult.Response.Success)
                {
                    var prompt = new Prompt
                    {
                        Message = "Enter your new Pin",
                        Type = PromptType.PinInput,
                        SubmittedAction = ResetPin
                    };
                    _alertDispatcher.DisplayPrompt(prompt);
                }
                else
                {
                    var prompt = new Prompt
                    {
                        Message = "Incorrect Password",
                        Type = PromptType.Alert,
                    };
                    _alertDispatcher.DisplayPrompt(prompt);
                }
            });
        }

        private void ResetPin(PromptResult result)
        {
            var profile = Profile;
            // The entered string is saved as it is, without a second confirmation entry.
            profile.Pin = result.StringState;
            _profileRepo.Save(profile);
        }

        public void DeleteProjectProfile()
        {
            // Deletion stops silently here, because ValidateProjectDelete has already shown the
            // reason.
            if (HasOustandingChanges)
            {
                return;
            }

            DeleteProjectFiles();
            _profileRepo.Delete(Profile.ID);
        }
        public void DeleteProjectFiles()
        {
            // Projects are listed from the user profile database, so it must be active before
            // _projectRepo is read.
            _databaseManager.SwitchToUserProfileDatabase(UserDatabaseKey);
            if (_projectRepo.TableExists)
            {
                // ToArray reads the whole list before the loop switches the active database for
                // each project.
                var projects = _projectRepo.All.Where(project => project.UserProfileID == Profile.ID).ToArray();
                foreach (var project in projects)
                {
                    var projectID = project.ID;

                    _databaseManager.SwitchToDatabaseContainingProjectData(UserDatabaseKey, projectID);
                    _databaseManager.DeleteProjectFiles(projectID);
                }
                // The user database and the project databases are removed only when the projects
                // table existed. Otherwise no files are touched.
                _databaseManager.DeleteUserDatabase(UserDatabaseKey);
                _databaseManager.DeleteAllProjectDatabasesForUser(UserDatabaseKey);
            }
        }
        public string ServerEnvironment
        {
           get  {
                // Compares a lowercased, trimmed copy, but the fallback shows ServerName
                // unchanged. ServerName must not be null.
                var servername=  ServerName.ToLower().Trim();
                if (servername == "api.fieldapp.example")
                {
                    // The first known host gives an empty suffix. The second gives "(staging)",
                    // and any other server gives its name in parentheses.
                    return "";
                }
                if (servername == "api.alpha.fieldapp.example")
                {
                    return "(staging)";
                }
                    return "(" + ServerName + ")"; ;
            }
        }
        private void DisplayPinPrompt()
        {
            var prompt = new Prompt
            {
                Message = "Please enter your PIN number",
                Type = PromptType.PinInput,
                SubmittedAction = OnPinEntered
            };
            _alertDispatcher.DisplayPrompt(prompt);
        }
        public UserProfile Profile { get; set; }
        /// <summary>
        /// For example, Profile.ID 7 gives "7.sqlite".
        /// </summary>
        public string UserDatabaseKey => $"{Profile.ID}.sqlite";
        private void OnPinEntered(PromptResult result)
        {
            // A plain string match against the stored PIN. On success the session takes this
            // profile before navigating.
            if (result.StringState == Profile.Pin)
            {
                _session.CurrentProfile = Profile;
                ShowViewModel<UserDatabaseUpgradeViewModel>();
                return;
            }
           
            var prompt = new Prompt
            {
                Message = "Invalid PIN entered!",
                Type = PromptType.Alert,
                SubmittedAction = promptResult =>
                {
                  DisplayPinPrompt();  
                }
            };
            _alertDispatcher.DisplayPrompt(prompt);
        }

        /// <summary>
        /// Returns true if there are any unsynched records associated with this profile.
        /// If user database does not exist, returns false.
        /// </summary>
        private bool HasOustandingChanges
        {
            get
            {
                // Reading this property has side effects: it switches the active database and may
                // show a prompt.
                _databaseManager.SwitchToUserProfileDatabase(UserDatabaseKey);

                // Any stops at the first project with pending changes, so only that project's
                // prompt is shown.
                return _projectRepo.TableExists &&
                    _projectRepo.All.Where(project => project.UserProfileID == Profile.ID).ToArray()
                       .Any(ValidateProjectDelete);
            }
        }

        /// <summary>
        /// Returns true if Project has any outstanding changes.
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        private bool ValidateProjectDelete(Project project)
        {
            var projectId = project.ID;
            // Pending records and associations are read from the project's own database, so that
            // database must be active first.
            _databaseManager.SwitchToDatabaseContainingProjectData(UserDatabaseKey, projectId);

            var records = _recordRepo.GetPendingRecords(projectId);

            var associrations = _recordService.GetPendingRecordAssociationViewModels(projectId);
            var recordsCount = records.Count();
            var associrationCount = associrations.Count();


            // Either pending records or pending associations block the delete.
            if (recordsCount > 0 || associrationCount > 0)
            {
                var prompt = new Prompt
                {
                    Message = $"Project {project.Name} has outstanding changes, commit or undo any changes before delete"
                };
                _alertDispatcher.DisplayPrompt(prompt);
                return true;
            }
            return false;
        }
    }
}
