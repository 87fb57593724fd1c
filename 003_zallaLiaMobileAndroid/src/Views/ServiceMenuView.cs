/*
 * Service menu activity that sets its layout when the view model arrives, forwards appear and
 * disappear events to the view model, and closes itself on any menu selection.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.IO;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.UI;
using zallaLia.Mobile.Core.ViewModels;
using Android.Widget;

namespace zallaLia.Mobile.Android.Views
{
    [Activity(Label = "Service Menu", ConfigurationChanges = ConfigChanges.Orientation)]
    public class ServiceMenuView : BaseMvxActivity
    {
        /// <summary>
        /// Casts base.ViewModel rather than DataContext; a bound view model of another type throws
        /// an invalid cast exception.
        /// </summary>
        public new ServiceMenuViewModel ViewModel => (ServiceMenuViewModel)base.ViewModel;

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.ServiceMenuView);
        }

        protected override void OnResume()
        {
            base.OnResume();
            
            ViewModel?.OnViewDidAppear();
        }

        protected override void OnPause()
        {
            base.OnPause();

            ViewModel?.OnViewDidDisappear();
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            // Any menu item, whatever its id, refreshes the parent before closing. Returning true
            // marks the selection as handled.
            ViewModel.RefreshParent();
            ViewModel.Close();
            return true;
        }
    }
}
