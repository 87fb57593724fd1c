using Android.App;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Views.Project
{
    /// <summary>
    /// Attachments still to download, for one record or the whole project; Download fetches them.
    /// </summary>
    [Activity(Label = "Download Attachments")]
    public class AttachmentSynchroniserView : BaseMvxActivity
    {
        public new AttachmentSynchroniserViewModel ViewModel => (AttachmentSynchroniserViewModel)DataContext;

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.AttachmentSynchroniserView);
        }
    }
}
