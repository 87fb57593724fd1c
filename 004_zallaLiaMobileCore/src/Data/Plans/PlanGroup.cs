/*
 * A plan group row that can nest under another group through ParentId, a foreign key into the same
 * table. Parent is not a column and is loaded through LazyLoader on each access. ProjectID is the
 * sync root, and the class is marked NeverDeletedRemotely.
 */
using zallaLia.Mobile.Core.Annotations;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using SQLite;

namespace zallaLia.Mobile.Core.Data.Plans
{
    [NeverDeletedRemotely]
    public class PlanGroup : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string Name { get; set; }
        [SyncRoot, Indexed]
        public int ProjectID { get; set; }
        [Indexed]
        [SyncForeignKey(typeof(PlanGroup))]
        [ForeignKey(typeof(PlanGroup), RequiresAccessor = false)]
        public int ParentId { get; set; }
        [Ignore]
        public PlanGroup Parent { get { return LazyLoader.Getter<PlanGroup, PlanGroup>(this, model => model.ParentId); } }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }
        [Indexed]
        public int SyncID { get; set; }
    }
}
