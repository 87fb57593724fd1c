/*
 * Feeds a paged, sectioned record list from IRecordService. The ListDataSource base calls the
 * *Internal overrides and GetBlock, and this class answers each one with the current search
 * options and display options. Rows are fetched in blocks of 100. The Update methods swap in new
 * options or a new filter and then call Refresh, so that counts, sections and blocks are asked for
 * again.
 */
using System.Linq;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.Data.Records
{
	internal class RecordDataSource : ListDataSource<ViewModels.RecordViewModel>
	{
			private readonly IRecordService _recordService;
			private RecordSearchOptions _recordServiceOptions;
			private DataSourceDisplayOptions _displayOptions;

				public RecordDataSource(IRecordService recordService, RecordSearchOptions recordServiceOptions, DataSourceDisplayOptions displayOptions)
			{
				_recordService = recordService;
				_recordServiceOptions = recordServiceOptions;
				_displayOptions = displayOptions;
				// Sets the page size used for every row request in GetBlock.
				BlockSize = 100;
			}

			protected override int GetCountInternal()
			{
				return _recordService.GetCount(_recordServiceOptions);
			}

			protected override int GetSectionCountInternal()
			{
				return _recordService.GetSectionCount(_recordServiceOptions, _displayOptions.DisplayType);
			}

			protected override int GetRowCountInternal(int sectionId)
			{
				return _recordService.GetRowCount(sectionId, _recordServiceOptions, _displayOptions.DisplayType);
			}

			protected override string GetSectionHeaderInternal(int sectionId)
			{
				// The header lookup gets a RecordSearchOptions built from the stored options
				// rather than the stored object itself.
				return _recordService.GetSectionHeader(sectionId, new RecordSearchOptions(_recordServiceOptions), _displayOptions.DisplayType);
			}

			protected override ViewModels.RecordViewModel[] GetBlock(int limit, int offset)
			{
				// OnGetBlock is called with true before the fetch and with false after it, so
				// listeners see the start and end of each load.
				OnGetBlock(true, limit);
				// The request is built from the stored options, but its IDs, paging and ordering
				// are overridden. The page size comes from BlockSize rather than the limit
				// argument, and OrderByField comes from the display options.
				var array = _recordService.GetSimpleRecordViewModels(new RecordSearchOptions(_recordServiceOptions)
				{
					IDs = _recordServiceOptions.IDs,
					Limit = BlockSize,
					Offset = offset,
					OrderByField = _displayOptions.OrderByField
				}).ToArray();
				OnGetBlock(false,limit);
				return array;
			}

			public void UpdateFilter(RecordFilter filter)
			{
				// This changes the stored options object in place, so any other holder of the same
				// RecordSearchOptions instance sees the new filter too.
				_recordServiceOptions.Filter = filter;
		// this forces the data source to call GetCount again and get the new count now that a filter has been applied
				Refresh();
			}

			public void UpdateDisplayOptions(DataSourceDisplayOptions displayOptions)
			{
				// A null argument keeps the current display options but still triggers a refresh.
				_displayOptions = displayOptions ?? _displayOptions;
				Refresh();
			}

			public void UpdateRecordServiceOptions(RecordSearchOptions recordServiceOptions)
			{
				_recordServiceOptions = recordServiceOptions ?? _recordServiceOptions;
				Refresh();
			}
		}
}
