/*
 * Links a plan hotspot to an option group value as a SQLite row tracked for sync. The two indexed
 * foreign key IDs hold the link. The ignored OptionGroupValue and PlanHotspot properties are not
 * columns and are fetched through LazyLoader with the matching ID on each access. ID
 * auto-increments locally, and SyncGuid is capped at 36 characters, the length of a hyphenated
 * GUID string.
 */
using zallaLia.Mobile.Core.Annotations;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Utilities;
using SQLite;

namespace zallaLia.Mobile.Core.Data.Plans
{
    public class HotspotOptionGroupValueMapping : IRecord, ISyncObject, IOptionGroupValueMapping
    {
        [Indexed]
        [ForeignKey(typeof(PlanHotspot))]
        [SyncForeignKey(typeof(PlanHotspot))]
        public int PlanHotspotID { get; set; }

        [Indexed]
        [ForeignKey(typeof(OptionGroupValue), RequiresAccessor = false)]
        [SyncForeignKey(typeof(OptionGroupValue))]
        public int OptionGroupValueID { get; set; }

        [Ignore]
        public OptionGroupValue OptionGroupValue { get { return LazyLoader.Getter<HotspotOptionGroupValueMapping, OptionGroupValue>(this, mapping => mapping.OptionGroupValueID); } }
        [Ignore]
        public PlanHotspot PlanHotspot { get { return LazyLoader.Getter<HotspotOptionGroupValueMapping, PlanHotspot>(this, model => model.PlanHotspotID); } }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }
        [Indexed]
        public int SyncID { get; set; }
    }
}
