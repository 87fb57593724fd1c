/*
 * The list is inflated when the view model is set, and each row tap opens the schedule at the same
 * position in the view model.
 */
using Android.App;
using Android.Widget;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels.ProgressSchedules;

namespace zallaLia.Mobile.Android.Views.Project.ProgressSchedule
{
    /// <summary>
    /// The project's progress schedules by name; a row opens its grid.
    /// </summary>
    [Activity(Label = "Progress Schedules")]
    public class ProgressScheduleListView : BaseMvxActivity
    {
        public new ProgressScheduleListViewModel ViewModel => (ProgressScheduleListViewModel)DataContext;

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.ProgressScheduleListView);
            // The row is found by position, so the list must show ProgressSchedules in their own
            // order.
            FindViewById<ListView>(Resource.Id.progressScheduleList).ItemClick +=
                (sender, args) => ViewModel.ProgressSchedules[args.Position].GoToProgressSchedule();
        }
    }
}
