/*
 * Stored row that pairs one option group value with one dashboard widget field. A field can point
 * to many of these through its Values collection, and both references are resolved lazily from
 * their integer keys.
 */
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using MoreLinq;
using SQLite;

namespace zallaLia.Mobile.Core.Dashboards
{
    public class MobileDashboardValue : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement] public int ID { get; set; }
        [Indexed(), MaxLength(36)] public string SyncGuid { get; set; }
        [Indexed] public int SyncID { get; set; }

        //optiongroupvalue
        [Indexed, SyncForeignKey(typeof(OptionGroupValue)), ForeignKey(typeof(OptionGroupValue), RequiresAccessor = false)]
        public int OptionGroupValueID { get; set; }

        /// <summary>
        /// Virtual and not a column; LazyLoader resolves it from OptionGroupValueID, whose key is
        /// declared with RequiresAccessor = false.
        /// </summary>
        [Ignore]
        public virtual OptionGroupValue OptionGroupValue
            => LazyLoader.Getter<MobileDashboardValue, OptionGroupValue>(this, model => model.OptionGroupValueID);

        //MobileDashboardWidgetField
        [Indexed, SyncForeignKey(typeof(MobileDashboardWidgetField)), ForeignKey(typeof(MobileDashboardWidgetField))]
        public int MobileDashboardWidgetFieldID { get; set; }

        /// <summary>
        /// Resolved from MobileDashboardWidgetFieldID; that key has no RequiresAccessor setting.
        /// </summary>
        [Ignore]
        public virtual MobileDashboardWidgetField MobileDashboardWidgetField
            => LazyLoader.Getter<MobileDashboardValue, MobileDashboardWidgetField>(this, model => model.MobileDashboardWidgetFieldID);
    }
}
