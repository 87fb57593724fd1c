using Android.App;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels.Workflows;

namespace zallaLia.Mobile.Android.Views.Project.Form
{
    /// <summary>
    /// The workflows a scanned QR code may start, each carrying the code's option value.
    /// </summary>
    [Activity(Label = "Workflows")]
    public class WorkflowListView : BaseMvxActivity
    {
        public new WorkflowListViewModel ViewModel => (WorkflowListViewModel)DataContext;

        protected override void OnViewModelSet()
        {
            ViewModel?.OnViewDidLoad();
            SetContentView(Resource.Layout.WorkflowListView);
        }
    }
}
