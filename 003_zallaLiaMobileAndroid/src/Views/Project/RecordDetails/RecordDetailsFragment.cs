/*
 * Shows a record's details as an expandable list and opens every section the adapter marks as not
 * collapsed. The list is set up both when the view is created and again when the view model
 * arrives, each time with a new adapter built from the current view model.
 * ConfigureExpandableListView makes the adapter and attaches it. ExpandSectionWithValues then
 * reads that adapter's section flags to expand groups.
 */
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Android.Views;
using Android.OS;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Android.Graphics.Drawables;
using Android.Widget;

namespace zallaLia.Mobile.Android.Views.Project.RecordDetails
{
    public class RecordDetailsFragment : MvxFragment
    {
        /// <summary>
        /// Creates the fragment view.
        /// </summary>
        /// <param name="inflater">The layout inflater.</param>
        /// <param name="container">The view container.</param>
        /// <param name="savedInstanceState">The saved instance state.</param>
        /// <returns>The created view.</returns>
        public override global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            RetainInstance = true;
            base.OnCreateView(inflater, container, savedInstanceState);
            var ignore = this.BindingInflate(Resource.Layout.RecordDetails, null);

            ExpandableListView expandableListView = ConfigureExpandableListView(out ExpandableRecordDetailsAdapter expandableRecordDetailsAdapter, ignore);

            ExpandSectionWithValues(expandableRecordDetailsAdapter, expandableListView);

            return ignore;
        }

        /// <summary>
        /// A fragment from the layout makes its view before the activity hands it the view model,
        /// so the list is set up again with it.
        /// </summary>
        public override void OnViewModelSet()
        {
            // With no view yet, OnCreateView will do the setup itself.
            if (View == null)
                return;

            ExpandableListView expandableListView = ConfigureExpandableListView(out ExpandableRecordDetailsAdapter expandableRecordDetailsAdapter, View);
            ExpandSectionWithValues(expandableRecordDetailsAdapter, expandableListView);
        }

        private ExpandableListView ConfigureExpandableListView(out ExpandableRecordDetailsAdapter expandableRecordDetailsAdapter, View view)
        {
            ExpandableListView expandableListView = view.FindViewById<ExpandableListView>(Resource.Id.expandableListViewDetails);
            // The adapter is built even when the list view is missing, so the caller always gets
            // its section flags. The returned list may be null.
            expandableRecordDetailsAdapter = new ExpandableRecordDetailsAdapter(view.Context, (zallaLia.Mobile.Core.DetailedRecordViewModel)ViewModel);

            if (expandableListView != null)
            {
                expandableListView.SetAdapter(expandableRecordDetailsAdapter);
            }

            return expandableListView;
        }

        private void ExpandSectionWithValues(ExpandableRecordDetailsAdapter expandableRecordDetailsAdapter, ExpandableListView expandableList)
        {
            // Each entry maps a group position to a collapsed flag. Only groups flagged false are
            // expanded, and nothing happens when the list view is null.
            foreach (var collapsedSection in expandableRecordDetailsAdapter.CollapsedSection)
            {
                if (!collapsedSection.Value && expandableList != null)
                {
                    expandableList.ExpandGroup(collapsedSection.Key);
                }
            }
        }
    }
}
