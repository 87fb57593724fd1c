/*
 * Backs the record list by wrapping a RecordDataSource built on the record service and keeping it
 * in step with a FilterViewModel, a display type and optional search options. Every change goes
 * through UpdateDataSource, which pushes display options, search options and the current filter
 * into the data source, refreshes the count message and raises DataSourceUpdated so the platform
 * view can reload. The display type switches between list view ordered by last modified date and
 * overdue view ordered by overdue date; only overdue view shows sections. When the navigation
 * bundle carries an option group value, the list is limited to that value's records.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Plans;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels.Filtering;
using MoreLinq;

namespace zallaLia.Mobile.Core.ViewModels
{
    public class RecordListViewModel : MvxViewModel
    {
        private readonly IAppLoggerService _appLoggerService;       

        public delegate void DataSourceUpdate();
        /// <summary>
        /// Raised at the end of every UpdateDataSource call, after the data source and count
        /// message have been refreshed.
        /// </summary>
        public event DataSourceUpdate DataSourceUpdated;
        private readonly RecordDataSource _dataSource; 
       
        public RecordListDisplayType CurrentDisplayType { get; private set; }
        public bool ShowSections => CurrentDisplayType == RecordListDisplayType.OverdueView;
        /// <summary>
        /// Each entry pairs a sort label with its action: "Due Date" switches to overdue view and
        /// "Date Modified" switches back to list view.
        /// </summary>
        public List<KeyValuePair<string, Action>> SortOptions;

        /// <summary>
        /// Marking the constructor Obsolete with error set to true makes any compiled call to it a
        /// build error.
        /// </summary>
        [Obsolete("Don't use this constructor - it's just here to stop the Windows Phone designer from crying so much.", true)]
        internal RecordListViewModel()
        {
        }

        public bool IsFromDashboardScreen { get; set; }

        public RecordListViewModel(IRecordService recordService,
            IRecordDefinitionService recordDefinitionService,
            IAppLoggerService appLoggerService)
        {            
            RecordService = recordService;
            // The filter is built from all record definitions once, at construction.
            FilterViewModel = new FilterViewModel(recordDefinitionService.GetAllRecordDefinitions());
            CurrentDisplayType = RecordListDisplayType.ListView;
            _appLoggerService = appLoggerService;

            // The data source starts with empty search options and list view ordered by last
            // modified date. The UpdateDataSource call that follows applies the filter and sets
            // the count message before any view binds.
            _dataSource = new RecordDataSource(
                RecordService,
                new RecordSearchOptions(),
                new DataSourceDisplayOptions {DisplayType = CurrentDisplayType, OrderByField = OrderByField.LastModifiedDate});
            UpdateDataSource();

            SortOptions = new List<KeyValuePair<string, Action>>
            {
                new KeyValuePair<string, Action>("Due Date", () =>
                {
                    ChangeDisplayType(RecordListDisplayType.OverdueView);
                }),
                new KeyValuePair<string, Action>("Date Modified", () =>
                {
                    ChangeDisplayType(RecordListDisplayType.ListView);
                })
            };
        }

        public void OnViewDidLoad()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Record List View - Loaded");
        }

        public void OnViewDidAppear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Record List View - Show");
        }

        public void OnViewDidDisappear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Record List View - Hide");
        }

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);
            // When opened for an option group value, RecordIDs holds the records linked to that
            // value and the list shows only them; the key's spelling must match what the caller
            // puts in the bundle.
            if (parameters.Data.ContainsKey(ViewModelLocator.OptinGroupValue))
            {
                // Convert.ToInt32 throws a FormatException if the bundle value is not numeric.
                var optinGroupValueId = Convert.ToInt32(parameters.Data[ViewModelLocator.OptinGroupValue]);
                var records = RecordService.GetRecordForOptionGroupValue(optinGroupValueId);
                RecordIDs = records;
                // Only search options are passed here; the display argument is left null.
                UpdateDataSource(null, new RecordSearchOptions { IDs = RecordIDs });
            }
        }

        public IEnumerable<int> RecordIDs { get; set; }

        public IRecordService RecordService { get; }

        private string _recordCountMessage;
        public string RecordCountMessage
        {
            get { return _recordCountMessage; }
            set
            {
                _recordCountMessage = value;
                RaisePropertyChanged(() => RecordCountMessage);
            }
        }

        [Obsolete("Don't use this! You should implement a device specific table view source adapter that uses the exposed DataSource to retrieve records", true)]
        public ObservableCollection<RecordViewModel> Records { get; set; }

        /// <summary>
        /// Both arguments default to null, while the filter is always re-read from FilterViewModel,
        /// so a caller that changed only the filter can call with no arguments. The count is read
        /// after all three updates so that the message matches them; for example, 12 records gives
        /// "12 RECORDS".
        /// </summary>
        public void UpdateDataSource(
            DataSourceDisplayOptions displayOptions = null, RecordSearchOptions dataOptions=null)
        {
            _dataSource.UpdateDisplayOptions(displayOptions);
            _dataSource.UpdateRecordServiceOptions(dataOptions);
            _dataSource.UpdateFilter(FilterViewModel.ToRecordFilter());
            RecordCountMessage = string.Format("{0} RECORDS", _dataSource.GetCount());

            DataSourceUpdated?.Invoke();
        }

        public FilterViewModel FilterViewModel { get; }

        /// <summary>
        /// Copies the filter into the filter view model and applies it to the data source.
        /// </summary>
        public void UpdateFilter(RecordFilter filter)
        {
            // FilterViewModel is get-only, so the incoming filter is copied into the existing
            // instance instead of replacing it.
            FilterViewModel.CopyFromRecordFilter(filter);            
            UpdateDataSource();
        }

        public IListDataSource<RecordViewModel> DataSource => _dataSource;

        public void ChangeDisplayType(RecordListDisplayType displayType)
        {
            // CurrentDisplayType is set before the refresh so that ShowSections already returns
            // the new value when the view reloads on DataSourceUpdated. Any other enum value
            // changes the type without refreshing the data source.
            CurrentDisplayType = displayType;
            switch (displayType)
            {
                case RecordListDisplayType.ListView:
                    UpdateDataSource(new DataSourceDisplayOptions { DisplayType = RecordListDisplayType.ListView, OrderByField = OrderByField.LastModifiedDate });
                    break;
                case RecordListDisplayType.OverdueView:
                    UpdateDataSource(new DataSourceDisplayOptions { DisplayType = RecordListDisplayType.OverdueView, OrderByField = OrderByField.OverDueDate });
                    break;
            }
        }
    }

}
