/*
 * Feeds a fragment pager with one page per dashboard in the given fragment's view model. Each page
 * is a new DashboardItemFragment bound to the dashboard at that index, so the page count follows
 * AllDashboards.Count.
 */
using Android.Runtime;
using AndroidX.Fragment.App;
using zallaLia.Mobile.Android.Views.Project;
using Java.Lang;

namespace zallaLia.Mobile.Android.Services.Adapters
{
	public class DashboardTabsPageAdapter : FragmentPagerAdapter
	{
		private readonly DashboardFragment _dashboardFragment;

		public DashboardTabsPageAdapter(FragmentManager fm, DashboardFragment dashboardFragment) : base(fm)
		{
			_dashboardFragment = dashboardFragment;
		}


		public override int Count => _dashboardFragment.ViewModel.AllDashboards.Count;

		public override Fragment GetItem(int position)
		{
			var dashboardItemFragment = new DashboardItemFragment() { ViewModel = _dashboardFragment.ViewModel.AllDashboards[position] };

			return dashboardItemFragment;
		}

		public override int GetItemPosition(Object @object)
		{
			// Returning PositionNone makes the pager drop and rebuild every page when notified of
			// a data change, so added or removed dashboards show up.
			return PositionNone;
		}
	}
}
