using Android.App;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Views.Project.RecordDetails
{
    /// <summary>
    /// The records a record field (or form field) links to; a tapped one opens.
    /// </summary>
    [Activity(Label = "Linked Records")]
    public class RecordFieldAssociatedRecordsView : BaseMvxActivity
    {
        public new RecordFieldAssociatedRecordsViewModel ViewModel => (RecordFieldAssociatedRecordsViewModel)DataContext;

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.RecordFieldAssociatedRecordsView);
        }
    }
}
