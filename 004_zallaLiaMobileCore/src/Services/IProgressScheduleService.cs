/*
 * Lists progress schedules or loads one by ID, and manages searched records: deleting the stored
 * ones or inserting the synced record IDs for one schedule.
 */
using System.Collections.Generic;

using zallaLia.Mobile.Core.ViewModels.ProgressSchedules;

namespace zallaLia.Mobile.Core.Services
{
    public interface IProgressScheduleService
    {
        List<ProgressScheduleListItemViewModel> Get();

        ProgressScheduleViewModel Get(int id);

        void DeleteProgressSchedulesSearchedRecords();

        void InsertProgressScheduleSearchedRecords(int progressScheduleSyncId, List<int> searchedRecordsSyncIds);
    }
}
