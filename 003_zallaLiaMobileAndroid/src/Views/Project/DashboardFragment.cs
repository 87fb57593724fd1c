/*
 * Shows the current user's name and last sync time, and pages through the view model's dashboards
 * in a ViewPager, mirrored by action bar tabs when there is more than one dashboard. OnCreateView
 * turns tab navigation off and inflates the bound layout. OnResume rebuilds the adapter and the
 * tabs each time the fragment comes back. A selected tab sets the active dashboard and moves the
 * pager, and a swiped page selects the matching tab. Tab positions index AllDashboards directly,
 * so tabs must be added in list order.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Android.Runtime;
using Android.Views;
using AndroidX.ViewPager.Widget;
using Android.Content;
using System.Linq;
using zallaLia.Mobile.Android.Services.Adapters;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data;

namespace zallaLia.Mobile.Android.Views.Project
{
    public class DashboardFragment : MvxFragment
        , ActionBar.ITabListener
    {
        /// <summary>
        /// Resolved through the MvvmCross container when the fragment is constructed, so
        /// ISessionContext must already be registered by then.
        /// </summary>
        readonly ISessionContext _sessionContext = Mvx.Resolve<ISessionContext>();
        ViewPager _pager;
        DashboardTabsPageAdapter _adapter;

        /// <summary>
        /// Hides the base property and casts DataContext, so binding any other view model type
        /// throws InvalidCastException on first use.
        /// </summary>
        public new DashboardViewModel ViewModel
        {
            get { return (DashboardViewModel)DataContext; }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            //Remove the tabs becasue we don't know if there are any dashboards yet.  I can't put this in onResume because there is a massive flicker
            this.Activity.ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
            base.OnCreateView(inflater, container, savedInstanceState);

            // Keeps this fragment instance across activity recreation, such as a rotation, instead
            // of building a new one.
            this.RetainInstance = true;

            return this.BindingInflate(Resource.Layout.fragment_dashboard, null);
        }


        public void OnTabReselected(ActionBar.Tab tab, FragmentTransaction ft)
        {
            //Do nothing
        }



        public override void OnResume()
        {
            //Check if there is are any dashboards, if there are none show the no dashboard layout, otherwise hide and show grid
            var noDashboards = this.View.FindViewById<TextView>(Resource.Id.NoDashboards);
            var userTV = this.View.FindViewById<TextView>(Resource.Id.UserName);
            var lastSyncTV = this.View.FindViewById<TextView>(Resource.Id.LastSync);

            ProjectUser user = _sessionContext.CurrentUser;

            userTV.Text = $"{user.FirstName} {user.LastName}";
            lastSyncTV.Text = "";
            // DateTime.MinValue marks a user who has never synced, so the label stays empty.
            if (user.LastSynced != DateTime.MinValue)
            {
                // The "G" format gives the short date plus long time in the current culture.
                lastSyncTV.Text = $"Latest Sync:{user.LastSynced.ToString("G")}";
            }

            // Reloaded on every resume, so the counts follow records saved or synced meanwhile.
            ViewModel.RefreshDataIfDirty();
            if (ViewModel.AllDashboards.Any() == false || ViewModel.AllDashboards.Count == 0)
            {
                noDashboards.Visibility = ViewStates.Visible;
            }
            else
            {
                noDashboards.Visibility = ViewStates.Gone;
            }

            _pager = this.View.FindViewById<ViewPager>(Resource.Id.DashboardPages);
            // A fresh adapter on every resume, so the pages reflect the refreshed dashboard list;
            // ChildFragmentManager is used because the pages are nested inside this fragment.
            _adapter = new DashboardTabsPageAdapter(this.ChildFragmentManager, this);
            _pager.Adapter = _adapter;

            // Clears the tabs from the previous resume so they are not added twice.
            this.Activity.ActionBar.RemoveAllTabs();
            this.Activity.ActionBar.Title = "Dashboards";

            // With zero or one dashboard, navigation stays Standard from OnCreateView, so no tab
            // bar is shown and the pager alone displays the content.
            if (ViewModel.AllDashboards.Count() > 1)
            {
                this.Activity.ActionBar.NavigationMode = ActionBarNavigationMode.Tabs;

                foreach (var dashboard in ViewModel.AllDashboards)
                {
                    this.Activity.ActionBar.AddTab(this.Activity.ActionBar.NewTab()
                        .SetText(dashboard.DashboardName)
                        .SetTabListener(this));
                }

                // A swipe selects the tab at the same position, which calls OnTabSelected and
                // keeps the active dashboard in step.
                _pager.PageSelected += (sender, args) => Activity.ActionBar.SetSelectedNavigationItem(args.Position);
            }

            base.OnResume();
        }

        public void OnTabSelected(ActionBar.Tab tab, FragmentTransaction ft)
        {
            // Assumes the tab index equals the dashboard's index in AllDashboards, as the loop in
            // OnResume guarantees.
            var dashboardModel = ViewModel.AllDashboards[tab.Position];

            ViewModel.SetActiveDashboard(dashboardModel.ID);

            _pager.SetCurrentItem(tab.Position, true);

        }

        public void OnTabUnselected(ActionBar.Tab tab, FragmentTransaction ft)
        {
            //Do nothing
        }

    }

}
