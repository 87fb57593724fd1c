/*
 * Shows the user database upgrade screen: when the view model is set it loads the layout, and each
 * time the activity resumes it asks the view model to migrate the user database if required.
 */
using Android.App;
using Android.Content.PM;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.Droid.Views.Attributes;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.UI;
using zallaLia.Mobile.Core.ViewModels;
using Cirrious.CrossCore;

namespace zallaLia.Mobile.Android.Views
{
    [Activity(NoHistory = true, Label = "Database Upgrade", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    public class UserDatabaseUpgradeView : BaseMvxActivity
    {
        protected override void OnPause()
        {
            base.OnPause();
        }

        public new UserDatabaseUpgradeViewModel ViewModel
        {
            // Reads the view model from DataContext rather than from base.ViewModel.
            get { return (UserDatabaseUpgradeViewModel)DataContext; }
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetContentView(Resource.Layout.UserDatabaseUpgradeView);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Runs on every resume, not just the first, and relies on DataContext already being
            // set.
            ViewModel.MigrateUserDatabaseIfRequired();
        }

    }
}
