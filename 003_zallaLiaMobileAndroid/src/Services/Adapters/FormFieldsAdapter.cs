/*
 * Picks a row layout for each form field view model and shows it as a bound list item.
 * FormFieldsLayout is a linear layout that installs this adapter in both of its constructors. The
 * layout choice runs in order: field type first, then multi-select, then locked, then timestamp. A
 * later rule overrides an earlier one, and the last two both force the static read-only row.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.Views;
using zallaLia.Mobile.Android.ViewModels;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Services;
using System.Collections.Generic;
using Cirrious.CrossCore;



namespace zallaLia.Mobile.Android.Services.Adapters
{
	internal class FormFieldsAdapter : MvxAdapterWithChangedEvent
	{
		public FormFieldsAdapter(Context context) : base(context)
		{
			// Resolved once from the MvvmCross container and read later for the current user's
			// administrator flags.
			_sessionContext = Mvx.Resolve<ISessionContext>();
		}

		/// <summary>
		/// Field types missing from this map keep the templateId passed in by the base adapter.
		/// </summary>
		private static readonly Dictionary<FieldType, int> FieldViews = new Dictionary<FieldType, int>()
		{
			{FieldType.Date, Resource.Layout.FormDateRowView },
			{FieldType.Option, Resource.Layout.FormListRowView },
			{FieldType.String, Resource.Layout.FormTextRowView },
			{FieldType.Integer, Resource.Layout.FormNumberRowView },
			{FieldType.Signature, Resource.Layout.FormFileRowView },
			{FieldType.DateTime, Resource.Layout.FormDateTimeRowView },
			{FieldType.Hyperlink, Resource.Layout.FormUrlRowView },
			{FieldType.Time, Resource.Layout.FormTimeRowView }
		};

		private readonly ISessionContext _sessionContext;

		protected override View GetBindableView(View convertView, object dataContext, int templateId)
		{
			var recordFieldViewModel = (Core.ViewModels.Forms.FormFieldViewModel)dataContext;

			if (FieldViews.ContainsKey(recordFieldViewModel.FieldType))
			{
				// Multi-select only applies to mapped types. For example, a multi-select Option
				// field gets FormMultipleListView instead of FormListRowView.
				templateId = recordFieldViewModel.MultiSelect ? Resource.Layout.FormMultipleListView : FieldViews[recordFieldViewModel.FieldType];
			}

			if (recordFieldViewModel.Locked)
			{
				// Locked fields always get the static row, whatever the type or multi-select
				// setting.
				templateId = Resource.Layout.FormStaticRowView;
			}

			// Timestamp fields are editable only for system administrators or administrators.
			// Every other user sees them through the static row.
			if (recordFieldViewModel.IsTimestamp && !_sessionContext.CurrentUser.IsSystemAdministrator && !_sessionContext.CurrentUser.IsAdministrator)
				templateId = Resource.Layout.FormStaticRowView;

			return new MvxListItemView(this.Context, this.BindingContext.LayoutInflater, dataContext,
				templateId);
		}
	}

	internal class FormFieldsLayout : MvxLinearLayout
	{
		public FormFieldsLayout(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			this.Adapter = new FormFieldsAdapter(context);
			var z = ItemsSource;
		}

		public FormFieldsLayout(Context context, IAttributeSet attrs, IMvxAdapterWithChangedEvent adapter)
			: base(context, attrs, adapter)
		{
			this.Adapter = new FormFieldsAdapter(context);
			var z = ItemsSource;
		}
	}
}
