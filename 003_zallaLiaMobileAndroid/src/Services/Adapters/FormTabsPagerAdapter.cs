/*
 * Supplies the two tabs of a form screen, both bound to the form activity's view model. Page 0 is
 * the form itself and page 1 shows attachments with edit mode off. The attachments fragment is
 * kept so Refresh can rebuild its pagers once the pager has created page 1.
 */
using Android.Runtime;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using zallaLia.Mobile.Android.Views.Project.Form;
using zallaLia.Mobile.Android.Views.Project.RecordDetails;

namespace zallaLia.Mobile.Android.Services.Adapters
{
	public class FormTabsPagerAdapter : FragmentPagerAdapter
	{
		private readonly FormFragmentActivity _recordFragmentActivity;

		public FormTabsPagerAdapter(FragmentManager fm, FormFragmentActivity recordFragmentActivity) : base(fm) 
		{
			_recordFragmentActivity = recordFragmentActivity;
		}

		public override Fragment GetItem(int position)
		{
			switch (position)
			{
				case 0:
					return new FormFragment { ViewModel = _recordFragmentActivity.ViewModel };
				case 1:
					_recordAttachments = new RecordAttachmentsFragment()
					{ ViewModel = _recordFragmentActivity.ViewModel, IsEditMode = false };
					// This reference is overwritten each time the pager asks for page 1, so
					// Refresh acts on the most recent attachments fragment.
					return _recordAttachments;
				default:
					return null;
			}
		}

		public override int Count => 2;

		private RecordAttachmentsFragment _recordAttachments;

		/// <summary>
		/// This does nothing before page 1 has been created.
		/// </summary>
		public void Refresh()
		{
			if (_recordAttachments != null)
				_recordAttachments.CreatePagers();
		}
	}
}
