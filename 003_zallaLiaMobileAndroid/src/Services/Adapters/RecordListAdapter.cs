using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Services.Adapters
{
    /// <summary>
    /// Rows of the record list read from its data source, which fetches them a block at a time as
    /// the list asks for them. With sections each section starts with its header row.
    /// </summary>
    public class RecordListAdapter : BaseAdapter<RecordViewModel>
    {
        private readonly Activity _context;
        private readonly IListDataSource<RecordViewModel> _dataSource;

        // A header's title or a record's position in the data source, one per row.
        private readonly List<object> _rows = new List<object>();

        public RecordListAdapter(Activity context, IListDataSource<RecordViewModel> dataSource, bool showSections)
        {
            _context = context;
            _dataSource = dataSource;
            if (!showSections)
            {
                _rows.AddRange(Enumerable.Range(0, dataSource.GetCount()).Cast<object>());
                return;
            }
            var position = 0;
            for (var section = 0; section < dataSource.GetSectionCount(); section++)
            {
                _rows.Add(dataSource.GetSectionHeader(section));
                for (var row = 0; row < dataSource.GetNumberOfItemsInSection(section); row++)
                    _rows.Add(position++);
            }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var record = this[position];
            if (record == null)
                return new TextView(_context) { Text = (string)_rows[position] };

            var view = _context.LayoutInflater.Inflate(Resource.Layout.RecordListRow, null);
            view.FindViewById<TextView>(Resource.Id.recordDisplayId).Text = record.RecordDisplayID;
            view.FindViewById<TextView>(Resource.Id.recordDefinition).Text = record.RecordDefinitionName;
            view.FindViewById<TextView>(Resource.Id.recordDescription).Text = record.Description;
            view.FindViewById<TextView>(Resource.Id.recordStatus).Text = record.Status;
            return view;
        }

        public override int Count => _rows.Count;

        /// <summary>
        /// The record of a row; null for a section header.
        /// </summary>
        public override RecordViewModel this[int position] => _rows[position] is int index ? _dataSource.GetModelAtPosition(index) : null;
    }
}
