/*
 * Activity listing plan groups: it loads the plan-groups layout, refreshes the view model once
 * after setting it, and forwards lifecycle events to it. The hardware back key and the action bar
 * home item both end in the view model's GoBack.
 */
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels.Plans;
using zallaLia.Mobile.Core.ViewModels.Workflows;
using Android.App;
using Android.Content.PM;
using Android.Views;

namespace zallaLia.Mobile.Android.Views.Project.Plan
{
    
    [Activity(
        Label = "PlanGroups")]
    public class PlanGroupListActivity : BaseMvxActivity
    {
        public new PlanGroupListViewModel ViewModel => (PlanGroupListViewModel)DataContext;

        protected override void OnViewModelSet()
        {
            ViewModel?.OnViewDidLoad();

            this.SetContentView(Resource.Layout.PlanGroupsFragment);

            ViewModel.RefreshViewModel();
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

        /// <summary>
        /// ID that Android gives the action bar home/up item; selecting it navigates back through
        /// the view model.
        /// </summary>
        private const int backButtonItemId = global::Android.Resource.Id.Home;

        public override void OnBackPressed()
        {
            // The default back handling runs first, then the view model is told to go back as
            // well.
            base.OnBackPressed();

            ViewModel.GoBack();
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (item.ItemId == backButtonItemId)
            {
                ViewModel.GoBack();
            }
            else
            {
                return base.OnMenuItemSelected(item.ItemId, item);
            }

            return base.OnMenuItemSelected(item.ItemId, item);
        }
    }
}
