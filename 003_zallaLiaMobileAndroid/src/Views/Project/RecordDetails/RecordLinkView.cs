using Android.App;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Views.Project.RecordDetails
{
    /// <summary>
    /// A record's linked records: those it links to and those linking to it; a tapped one opens.
    /// </summary>
    [Activity(Label = "Linked Records")]
    public class RecordLinkView : BaseMvxActivity
    {
        public new RecordLinkViewModel ViewModel => (RecordLinkViewModel)DataContext;

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.RecordLinkView);
            Title = "Linked Records: " + ViewModel.RecordViewModel?.RecordDisplayID;
        }
    }
}
