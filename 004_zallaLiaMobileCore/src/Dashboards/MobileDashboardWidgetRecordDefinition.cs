/*
 * Stored row that links one record definition to one dashboard widget. A widget's
 * RecordDefinitions collection corresponds to these rows, and both sides are resolved lazily
 * through LazyLoader from integer keys.
 */
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using MoreLinq;
using SQLite;

namespace zallaLia.Mobile.Core.Dashboards
{
    public class MobileDashboardWidgetRecordDefinition : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement] public int ID { get; set; }
        [Indexed(), MaxLength(36)] public string SyncGuid { get; set; }
        [Indexed] public int SyncID { get; set; }

        //recorddefinition
        [Indexed, SyncForeignKey(typeof(RecordDefinition)), ForeignKey(typeof(RecordDefinition), RequiresAccessor = false)]
        public int RecordDefinitionID { get; set; }

        /// <summary>
        /// Virtual and not a column; resolved from RecordDefinitionID, whose key is declared with
        /// RequiresAccessor = false.
        /// </summary>
        [Ignore]
        public virtual RecordDefinition RecordDefinition
            => LazyLoader.Getter<MobileDashboardWidgetRecordDefinition, RecordDefinition>(this, model => model.RecordDefinitionID);

        //MobileDashboardWidget
        [Indexed, SyncForeignKey(typeof(MobileDashboardWidget)), ForeignKey(typeof(MobileDashboardWidget))]
        public int MobileDashboardWidgetID { get; set; }

        /// <summary>
        /// Resolved from MobileDashboardWidgetID, the sync foreign key to the parent widget.
        /// </summary>
        [Ignore]
        public virtual MobileDashboardWidget MobileDashboardWidget
            => LazyLoader.Getter<MobileDashboardWidgetRecordDefinition, MobileDashboardWidget>(this, model => model.MobileDashboardWidgetID);
    }
}
