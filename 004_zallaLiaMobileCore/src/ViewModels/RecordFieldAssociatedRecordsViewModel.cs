/*
 * Init replaces the Records collection with the record service's result for the given parameters
 * and raises a change so bindings pick up the new instance. GetRecordCollection hands out a
 * delegate that reads Records only when it is called, so callers always get the current
 * collection.
 */
using System;
using System.Collections.ObjectModel;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// Lists the records associated with a form field or a record field.
    /// </summary>
    public class RecordFieldAssociatedRecordsViewModel : ViewModel, IRecordListSupplier
    {
        private readonly IRecordService _recordService;

        public RecordFieldAssociatedRecordsViewModel(IRecordService recordService)
        {
            _recordService = recordService;
            Records = new ObservableCollection<DetailedRecordViewModel>();
        }

        public ObservableCollection<DetailedRecordViewModel> Records { get; private set; }

        public Func<ObservableCollection<DetailedRecordViewModel>> GetRecordCollection => () => Records;

        public void Init(RecordFieldAssociatedRecordParameters parameters)
        {
            Records = new ObservableCollection<DetailedRecordViewModel>(_recordService.GetRecordFieldAssociatedRecords(parameters));
            RaisePropertyChanged(() => Records);
        }

        public void Close()
        {
            Close(this);
        }
    }
}
