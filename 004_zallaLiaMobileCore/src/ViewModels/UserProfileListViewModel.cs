/*
 * Shows the stored user profiles as view models and offers navigation to screens for adding and
 * deleting profiles. RefreshData runs in the constructor and rebuilds the list from the
 * repository. It assigns the list through the Profiles setter, which notifies bound views.
 * HelpMessage picks its alert text from the session's app type. Online mirrors the session's
 * offline flag in inverted form.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.UI;

namespace zallaLia.Mobile.Core.ViewModels
{
    public class UserProfileListViewModel : MvxViewModel, IRefresh
    {
        private readonly ISessionContext _session;
        private readonly IRepository<Data.Local.UserProfile> _profileRepo;
        private readonly IAlertDispatcher _alertDispatcher;
        private List<UserProfileViewModel> _profiles;

        public UserProfileListViewModel(ISessionContext session, IRepository<Data.Local.UserProfile> profileRepo,
            IAlertDispatcher alertDispatcher)
        {
            _session = session;
            _profileRepo = profileRepo;
            _alertDispatcher = alertDispatcher;
            RefreshData();
        }

        /// <summary>
        /// Profiles is replaced as a whole list rather than edited in place. A plain List does not
        /// notify bindings on its own changes.
        /// </summary>
        public List<UserProfileViewModel> Profiles
        {
            get { return _profiles; }
            set
            {
                _profiles = value;
                RaisePropertyChanged(() => Profiles);
            }
        }

        public ICommand AddCommand
        {
            get
            {
                // Like the delete command, this builds a new command on each read and only
                // navigates. It does not refresh this list.
                return new MvxCommand(() =>
                {
                    ShowViewModel<AddUserProfileViewModel>();
                });
            }
        }

        public void HelpMessage()
        {
            // Only the first app type gets the first text. Every other value falls to the second
            // alert.
            if (_session.AppType == AppType.zallaLia)
                _alertDispatcher.DisplayAlert(
                    "zallaLia is an enterprise app used for defect and workflow management. In order to use it you will need to have or register an account. Please email support@vendor.example if you require login details. Further information is available at http://product-info.example");
            else
                _alertDispatcher.DisplayAlert(
                    "iFireAudit, intelligent fire safety software specifically developed to professionalise your fire safety management and auditing processes. In order to use it you will need to have or register an account. Please email support@vendor.example if you require login details.");
        }

        public ICommand DeleteCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    ShowViewModel<UserProfileDeleteViewModel>();
                });
            }
        }

        public void RefreshData()
        {
            Profiles = new List<UserProfileViewModel>(_profileRepo.All.Select(profile =>
            {
                // Each profile view model is built through the IoC container, so its constructor
                // dependencies get resolved. Its display fields are then copied from the stored
                // profile.
                var profileViewModel = Mvx.IocConstruct<UserProfileViewModel>();
                profileViewModel.Profile = profile;
                profileViewModel.EmailAddress = profile.EmailAddress;
                // The first and last names are joined with a single space, even when one of them
                // is empty.
                profileViewModel.FullName = $"{profile.FirstName} {profile.LastName}";
                // A server name that contains the given host fragment is shown as a short label.
                // Any other server name is shown unchanged.
                profileViewModel.ServerName = profile.ServerName.Contains("api-mea.server.example") ? "MEA" : profile.ServerName;
                return profileViewModel;
            }));
        }
        
        public string Version => App.Version;

        public bool Online
        {
            get { return !this._session.WorkOffline; }
            set
            {
                this._session.WorkOffline = !value;
                this.RaisePropertyChanged(() => this.Online);
            }
        }
    }
}
