using System.Collections.Generic;
using Android.App;
using Android.Widget;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Views.UserProfile
{
    /// <summary>
    /// Profile upkeep: a tapped profile offers Delete Profile or Reset Pin. The view model raises
    /// its properties once a profile is done with, and the list is read again.
    /// </summary>
    [Activity(Label = "Manage Profiles")]
    public class UserProfileDeleteView : BaseMvxActivity
    {
        private ListView _list;
        private List<UserProfileViewModel> _profiles;

        public new UserProfileDeleteViewModel ViewModel => (UserProfileDeleteViewModel)DataContext;

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.UserProfileDeleteView);

            _list = FindViewById<ListView>(Resource.Id.profileList);
            _list.ItemClick += (sender, args) => ViewModel.ManageProfileCommand.Execute(_profiles[args.Position]);
            ViewModel.PropertyChanged += (sender, args) => ShowProfiles();
            ShowProfiles();
        }

        private void ShowProfiles()
        {
            // Profiles builds new rows on each read, so the rows tapped are the rows shown.
            _profiles = ViewModel.Profiles;
            _list.Adapter = new UserListAdapter(this, _profiles);
        }
    }
}
