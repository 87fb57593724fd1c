/*
 * A local row pairing a record SyncID with a progress schedule view SyncID.
 */
using SQLite;

namespace zallaLia.Mobile.Core.Data.ProgressScheduleViews
{
	public class ProgressScheduleSearchedRecord
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
		public int RecordSyncID { get; set; }
		public int ProgressScheduleViewSyncID { get; set; }
	}
}
