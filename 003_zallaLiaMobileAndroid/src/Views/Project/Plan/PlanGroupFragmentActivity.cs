/*
 * Fragment that inflates the plan-groups layout with MvvmCross binding and, on each resume, sets
 * the activity title and asks its PlanGroupViewModel to refresh.
 */
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using zallaLia.Mobile.Core.ViewModels.Plans;

namespace zallaLia.Mobile.Android.Views.Project.Plan
{
    public class PlanGroupFragmentActivity : MvxFragment
    {
        public new PlanGroupViewModel ViewModel => (PlanGroupViewModel)DataContext;

        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Keeps this fragment instance across activity recreation, so its view model survives
            // configuration changes.
            this.RetainInstance = true;

            return this.BindingInflate(Resource.Layout.PlanGroupsFragment, null);
        }

        public override void OnResume()
        {
            base.OnResume();

            this.Activity.ActionBar.Title = "Plans Group";

            ViewModel.RefreshViewModel();
        }

    }
}
