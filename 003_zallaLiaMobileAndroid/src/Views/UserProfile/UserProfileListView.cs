using Android.App;
using Android.Widget;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Views.UserProfile
{
    /// <summary>
    /// The profile picker: a tapped profile asks for its PIN; Add registers a new profile and
    /// Manage Profiles opens the delete and PIN reset screen. The list is rebuilt whenever the
    /// view model reads the profiles again (each time this screen regains focus).
    /// </summary>
    [Activity(Label = "Profiles")]
    public class UserProfileListView : BaseMvxActivity
    {
        private ListView _profiles;

        public new UserProfileListViewModel ViewModel => (UserProfileListViewModel)DataContext;

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.UserProfileListView);

            _profiles = FindViewById<ListView>(Resource.Id.profileList);
            _profiles.ItemClick += (sender, args) => ViewModel.Profiles[args.Position].LoadProfileCommand.Execute(null);
            FindViewById<Button>(Resource.Id.help).Click += (sender, args) => ViewModel.HelpMessage();
            ViewModel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(ViewModel.Profiles))
                    ShowProfiles();
            };
            ShowProfiles();
        }

        private void ShowProfiles()
        {
            _profiles.Adapter = new UserListAdapter(this, ViewModel.Profiles);
        }
    }
}
