using Android.App;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Views
{
    /// <summary>
    /// The signed-in profile's projects, refreshed from the server when shown; a tapped project
    /// runs its first sync or, when already on the device, rebuilds its caches.
    /// </summary>
    [Activity(Label = "Projects")]
    public class ProjectListView : BaseMvxActivity
    {
        public new ProjectListViewModel ViewModel => (ProjectListViewModel)DataContext;

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.ProjectListView);
        }
    }
}
