using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Android.Services.Adapters
{
	/// <summary>
	/// One row per document with its file name; a copy of the list is kept, in the view model's order.
	/// </summary>
	public class DocumentListAdapter : BaseAdapter<RecordFileViewModel>
	{
		private readonly Activity _context;
		private readonly List<RecordFileViewModel> _items;

		public DocumentListAdapter(Activity context, IEnumerable<RecordFileViewModel> items)
		{
			_context = context;
			_items = items?.ToList() ?? new List<RecordFileViewModel>();
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = convertView ?? _context.LayoutInflater.Inflate(Resource.Layout.DocumentListItem, null);
			view.FindViewById<TextView>(Resource.Id.documentNameTextView).Text = _items[position].Filename;
			return view;
		}

		public override int Count => _items.Count;
		public override RecordFileViewModel this[int position] => _items[position];
	}
}
