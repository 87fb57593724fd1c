/*
 * Stores one StepLink entry of a ProgressScheduleView as a SQLite row, linked by integer IDs and
 * positioned by SortOrder. StepLink and ProgressScheduleView are ignored properties, not columns.
 * Each read resolves its object through LazyLoader from the matching ID, so the stored IDs must
 * match existing rows for the getters to find anything.
 */
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Steps;

namespace zallaLia.Mobile.Core.Data.ProgressScheduleViews
{
    [IgnoreServerProperty("InfoColor")]
	[IgnoreServerProperty("StepColor")]
	[NeverDeletedRemotely]
	public class ProgressScheduleStepDefinition : IRecord, ISyncObject
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		public int SortOrder { get; set; }

		[Indexed, ForeignKey(typeof(StepLink)), SyncForeignKey(typeof(StepLink))]
        public int StepLinkID { get; set; }

		[Ignore]
		public StepLink StepLink 
		{
			get { return LazyLoader.Getter<ProgressScheduleStepDefinition, StepLink>(this, pssd => (int?)pssd.StepLinkID); }
		}

		[Indexed, ForeignKey(typeof(ProgressScheduleView)), SyncForeignKey(typeof(ProgressScheduleView))]
        public int ProgressScheduleViewID { get; set; }

		[Ignore]
		public ProgressScheduleView ProgressScheduleView 
		{
			get { return LazyLoader.Getter<ProgressScheduleStepDefinition, ProgressScheduleView>(this, pssd => (int?)pssd.ProgressScheduleViewID); }
		}
		[Indexed, MaxLength(36)]
		public string SyncGuid { get; set; }
		[Indexed]
		public int SyncID { get; set; }
	}
}
