/*
 * Chooses a row layout for each record field view model and shows it as a bound list item.
 * RecordFieldsLayout is a linear layout that installs this adapter in both constructors. Unlike
 * the form adapter, the choice depends only on which optional values the field carries, never on
 * its type.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.Views;
using zallaLia.Mobile.Android.ViewModels;


namespace zallaLia.Mobile.Android.Services.Adapters
{
	internal class RecordFieldsAdapter : MvxAdapterWithChangedEvent
	{
		public RecordFieldsAdapter(Context context) : base(context)
		{
		}

		protected override View GetBindableView(View convertView, object dataContext, int templateId)
		{
			var recordFieldViewModel = (Core.ViewModels.RecordFieldViewModel)dataContext;

			// The checks run in priority order: a file storage key wins over hyperlink text. A
			// field with both shows the image row, and a field with neither shows the plain row.
			if (!string.IsNullOrEmpty(recordFieldViewModel.FileStorageKey))
			{
				templateId = Resource.Layout.RecordFieldImageRowView;
			}
			else if (!string.IsNullOrEmpty(recordFieldViewModel.HyperlinkText))
			{
				templateId = Resource.Layout.RecordFieldHypelinkRowView;
			}
			else
			{
				templateId = Resource.Layout.RecordFieldRowView;
			}

			return new MvxListItemView(this.Context, this.BindingContext.LayoutInflater, dataContext,
				templateId);
		}
	}

	internal class RecordFieldsLayout : MvxLinearLayout
	{
		public RecordFieldsLayout(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			this.Adapter = new RecordFieldsAdapter(context);
		}
		public RecordFieldsLayout(Context context, IAttributeSet attrs, IMvxAdapterWithChangedEvent adapter)
			: base(context, attrs, adapter)
		{
			this.Adapter = new RecordFieldsAdapter(context);
		}
	}
}
