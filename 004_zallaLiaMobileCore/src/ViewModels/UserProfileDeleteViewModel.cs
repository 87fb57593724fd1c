using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Data;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// Profile upkeep: lists the stored profiles; choosing one offers to delete it or to reset its
    /// PIN. The profile row refreshes this screen when it is done, and Profiles is read afresh
    /// from the store each time.
    /// </summary>
    public class UserProfileDeleteViewModel : MvxViewModel
    {
        private readonly IRepository<Data.Local.UserProfile> _profileRepo;

        public UserProfileDeleteViewModel(IRepository<Data.Local.UserProfile> profileRepo)
        {
            _profileRepo = profileRepo;
        }

        public List<UserProfileViewModel> Profiles => _profileRepo.All.Select(profile =>
        {
            var profileViewModel = Mvx.IocConstruct<UserProfileViewModel>();
            profileViewModel.Profile = profile;
            profileViewModel.EmailAddress = profile.EmailAddress;
            profileViewModel.FullName = $"{profile.FirstName} {profile.LastName}";
            profileViewModel.ServerName = profile.ServerName;
            return profileViewModel;
        }).ToList();

        public ICommand ManageProfileCommand => new MvxCommand<UserProfileViewModel>(profile => profile.DeleteProfile(this));

        public void Close()
        {
            Close(this);
        }
    }
}
