/*
 * Response wrapper that holds the record and progress schedule pairs a search returned.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.RemoteApi.ProgressSchedules
{
    public class ProgressSchedulesSearchedRecordsResponse
    {
        public List<ProgressScheduleSearchedRecord> ProgressSchedulesSearchedRecords { get; set; }
    }
}
