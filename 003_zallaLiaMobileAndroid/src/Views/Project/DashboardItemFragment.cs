using Android.OS;
using Android.Views;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;

namespace zallaLia.Mobile.Android.Views.Project
{
    /// <summary>
    /// One dashboard page: its widgets with their record counts. DashboardTabsPageAdapter sets the
    /// DashboardItemViewModel; tapping a widget opens the records its filter matches.
    /// </summary>
    public class DashboardItemFragment : MvxFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.DashboardItemFragment, null);
        }
    }
}
