/*
 * Pairs a record identifier with a progress schedule identifier from a search result.
 */
namespace zallaLia.Mobile.Core.RemoteApi.ProgressSchedules
{
    public class ProgressScheduleSearchedRecord
    {
        public int RecordId { get; set; }

        public int ProgressScheduleId { get; set; }
    }
}
