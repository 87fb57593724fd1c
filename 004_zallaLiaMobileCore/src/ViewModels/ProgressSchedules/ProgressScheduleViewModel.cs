/*
 * Holds one progress schedule: its name, info and step columns, and its full and filtered row
 * collections. It opens a record's detail view only when the record exists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using zallaLia.Mobile.Core.Data.Records;
using Cirrious.CrossCore;

namespace zallaLia.Mobile.Core.ViewModels.ProgressSchedules
{
	public class ProgressScheduleViewModel : ViewModel
    {
        public int ObjectID { get; set; }
        public string Name { get; set; }
	    public List<ProgressScheduleInfoColumnViewModel> InfoColumns { get; set; }
	    public List<ProgressScheduleStepColumnViewModel> StepColumns { get; set; }
	    public ObservableCollection<ProgressScheduleRowViewModel> Rows { get; set; }
	    public ObservableCollection<ProgressScheduleRowViewModel> FilteredRows { get; set; }

	    public void NavigateToRecord(int recordId)
	    {
	        // The repository is resolved from the Mvx container on each call. An ID with no user
	        // record makes this method do nothing, with no message.
	        if (Mvx.Resolve<IUserRecordRepository>().IsUserRecordExistent(recordId))
	        {
	            // Passes the record ID as the ObjectID parameter of the detail view.
	            ShowViewModel<DetailedRecordViewModel>(new Dictionary<string, string>
                                                        {
                                                            { ViewModelLocator.ObjectID, recordId.ToString() }
                                                        });
	        }
	    }

	}
}
