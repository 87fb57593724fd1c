using Android.App;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Views.Project.Form
{
    /// <summary>
    /// The workflows the user may start; a row opens the workflow's first form or choice.
    /// </summary>
    [Activity(Label = "New Record")]
    public class NewRecordView : BaseMvxActivity
    {
        public new NewRecordViewModel ViewModel => (NewRecordViewModel)DataContext;

        protected override void OnViewModelSet()
        {
            ViewModel?.OnViewDidLoad();
            SetContentView(Resource.Layout.WorkflowListView);
        }
    }
}
