/*
 * Stored field of a dashboard widget that ties a record field definition and an option group to
 * that widget. Its parent and both references are kept as integer keys and resolved through
 * LazyLoader. Values, DynamicUserValues and DynamicRoleValues are not columns; they match the
 * MobileDashboardValue, DashboardUser and DashboardRole rows that point back through
 * MobileDashboardWidgetFieldID and stay null until other code assigns them.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using MoreLinq;
using SQLite;

namespace zallaLia.Mobile.Core.Dashboards
{
    public class MobileDashboardWidgetField : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement] public int ID { get; set; }
        [Indexed(), MaxLength(36)] public string SyncGuid { get; set; }
        [Indexed] public int SyncID { get; set; }

        //recorddefinitionfield
        [Indexed, SyncForeignKey(typeof(RecordFieldDefinition)), ForeignKey(typeof(RecordFieldDefinition), RequiresAccessor = false)]
        public int RecordFieldDefinitionID { get; set; }

        /// <summary>
        /// Virtual and not a column; resolved from RecordFieldDefinitionID.
        /// </summary>
        [Ignore]
        public virtual RecordFieldDefinition RecordFieldDefinition
            => LazyLoader.Getter<MobileDashboardWidgetField, RecordFieldDefinition>(this, model => model.RecordFieldDefinitionID);

        //optiongroup
        [Indexed, SyncForeignKey(typeof(OptionGroup)), ForeignKey(typeof(OptionGroup), RequiresAccessor = false)]
        public int OptionGroupID { get; set; }

        /// <summary>
        /// Resolved from OptionGroupID.
        /// </summary>
        [Ignore] public virtual OptionGroup OptionGroup => LazyLoader.Getter<MobileDashboardWidgetField, OptionGroup>(this, model => model.OptionGroupID);

        [Ignore] public virtual IEnumerable<MobileDashboardValue> Values { get; set; }

        [Ignore] public virtual IEnumerable<DashboardUser> DynamicUserValues { get; set; }

        [Ignore] public virtual IEnumerable<DashboardRole> DynamicRoleValues { get; set; }

        /// <summary>
        /// Stored as a column, unlike the collections above.
        /// </summary>
        public bool ActiveUser { set; get; }

        //MobileDashboardWidget
        [Indexed, SyncForeignKey(typeof(MobileDashboardWidget)), ForeignKey(typeof(MobileDashboardWidget))]
        public int MobileDashboardWidgetID { get; set; }

        /// <summary>
        /// Resolved from MobileDashboardWidgetID, the sync foreign key to the parent widget.
        /// </summary>
        [Ignore]
        public virtual MobileDashboardWidget MobileDashboardWidget
            => LazyLoader.Getter<MobileDashboardWidgetField, MobileDashboardWidget>(this, model => model.MobileDashboardWidgetID);

    }
}
