using Android.App;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Views.Project
{
    /// <summary>
    /// The records waiting to upload (with their linked records); Sync sends them and their files,
    /// and the result comes back as an alert.
    /// </summary>
    [Activity(Label = "Sync")]
    public class SyncView : BaseMvxActivity
    {
        public new SyncViewModel ViewModel => (SyncViewModel)DataContext;

        protected override void OnViewModelSet()
        {
            ViewModel.OnViewDidLoad();
            SetContentView(Resource.Layout.SyncView);
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.OnViewDidAppear();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.OnViewDidDisappear();
        }
    }
}
