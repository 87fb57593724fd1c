/*
 * Portrait activity for the database upgrade screen that forwards lifecycle events to its view
 * model. Setting the view model signals load, resuming signals appear and then loaded, and pausing
 * signals disappear.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Cirrious.CrossCore;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.IO;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.UI;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Views
{
    [Activity(Label = "Database Upgrade", NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation)]
    public class DatabaseUpgradeView : BaseMvxActivity
    {
        protected override void OnPause()
        {
            base.OnPause();

            ViewModel?.OnViewDidDisappear();
        }

        public new DatabaseUpgradeViewModel ViewModel => (DatabaseUpgradeViewModel)DataContext;

        protected override void OnViewModelSet()
        {
            ViewModel?.OnViewDidLoad();
            base.OnViewModelSet();
            SetContentView(Resource.Layout.DatabaseUpgradeView);
        }

        protected override void OnResume()
        {
            base.OnResume();
            
            ViewModel?.OnViewDidAppear();

            // OnViewLoaded runs on every resume, not only the first one, on the UI thread after
            // OnViewDidAppear. Returning to the screen after a pause triggers it again.
            ViewModel?.OnViewLoaded();
        }
    }
}
