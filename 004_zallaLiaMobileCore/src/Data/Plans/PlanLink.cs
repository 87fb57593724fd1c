/*
 * Places a record on a plan at an X and Y location, stored as a sync-tracked SQLite row with
 * foreign keys to Plan and Record. The Plan and Record properties are not columns and are loaded
 * through LazyLoader by PlanID and RecordID. IsPlaceholder is client side only, and
 * PlanLinkRepository deletes placeholder links by ID.
 */
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Utilities;
using SQLite;

namespace zallaLia.Mobile.Core.Data.Plans
{
    public class PlanLink : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public double XLocation { get; set; }

        public double YLocation { get; set; }

        [Indexed]
        [SyncForeignKey(typeof(Plan))]
        [ForeignKey(typeof(Plan))]
        public int PlanID { get; set; }

        [Ignore]
        public Plan Plan { get { return LazyLoader.Getter<PlanLink, Plan>(this, model => model.PlanID); } }

        [Ignore]
        public Record Record { get { return LazyLoader.Getter<PlanLink, Record>(this, model => model.RecordID); } }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }

        [Indexed]
        [SyncForeignKey(typeof(Record))]
        [ForeignKey(typeof(Record))]
        public int RecordID { get; set; }

        [ClientSideOnly]
        public bool IsPlaceholder { get; set; }

        [Indexed]
        public int SyncID { get; set; }
    }
}
