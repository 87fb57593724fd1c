using Android.App;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Views.Project
{
    /// <summary>
    /// Downloads the project again with its files once the user confirms, showing the progress;
    /// the caches are then built again and the project reopens.
    /// </summary>
    [Activity(Label = "Project Resync")]
    public class ProjectResyncView : BaseMvxActivity
    {
        public new ProjectResyncViewModel ViewModel => (ProjectResyncViewModel)DataContext;

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.ProjectResyncView);
        }

        /// <summary>
        /// Back is ignored while the resync runs, as on the initial sync.
        /// </summary>
        public override void OnBackPressed()
        {
            if (!ViewModel.IsProcessing)
                base.OnBackPressed();
        }
    }
}
