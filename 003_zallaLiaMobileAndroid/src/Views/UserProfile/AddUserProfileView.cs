using Android.App;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Views.UserProfile
{
    /// <summary>
    /// Registers a profile: e-mail, password, server, PIN and its confirmation. Each refusal comes
    /// back as an alert; once the server accepts, the view model closes this screen.
    /// </summary>
    [Activity(Label = "Add Profile")]
    public class AddUserProfileView : BaseMvxActivity
    {
        public new AddUserProfileViewModel ViewModel => (AddUserProfileViewModel)DataContext;

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.AddUserProfileView);
        }
    }
}
