/*
 * Supplies the two tabs of a record details screen. Both pages are bound to the activity's view
 * model: page 0 shows record details and page 1 shows attachments in edit mode. The attachments
 * fragment is kept so Refresh can rebuild its pagers later.
 */
using AndroidX.Fragment.App;
using zallaLia.Mobile.Android.Views.Project.RecordDetails;
using Java.Lang;

namespace zallaLia.Mobile.Android.Services.Adapters
{
	public class DetailsTabsPagerAdapter : FragmentPagerAdapter
	{
		readonly RecordFragmentActivity _recordFragmentActivity;

		public DetailsTabsPagerAdapter(FragmentManager fm, RecordFragmentActivity recordFragmentActivity) : base(fm)
		{
			this._recordFragmentActivity = recordFragmentActivity;
		}

		public override AndroidX.Fragment.App.Fragment GetItem(int position)
		{
			switch (position)
			{
				case 0:
					return new RecordDetailsFragment() { ViewModel = _recordFragmentActivity.ViewModel };
				case 1:
					_recordAttachments = new RecordAttachmentsFragment() { ViewModel = _recordFragmentActivity.ViewModel, IsEditMode = true };
					return _recordAttachments;
				default:
					// Positions past Count (2) yield no fragment.
					return null;
			}
		}


		private RecordAttachmentsFragment _recordAttachments;

		public void Refresh()
		{
			// Until the pager has asked for page 1 there is no attachments fragment, and Refresh
			// does nothing.
			if (_recordAttachments != null)
				_recordAttachments.CreatePagers();
		}

		public override int Count => 2;
	}
}
