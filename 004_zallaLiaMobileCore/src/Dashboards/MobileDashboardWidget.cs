/*
 * Stored dashboard widget under a MobileDashboard, with a name, colour and flag as columns. Its
 * fields and record definitions are separate rows that point back through MobileDashboardWidgetID,
 * and the collections here are not filled by the table itself.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using MoreLinq;
using SQLite;

namespace zallaLia.Mobile.Core.Dashboards
{
    public class MobileDashboardWidget : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement] public int ID { get; set; }
        [Indexed(), MaxLength(36)] public string SyncGuid { get; set; }
        [Indexed] public int SyncID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Not a column; stays null until assigned.
        /// </summary>
        [Ignore] public IEnumerable<MobileDashboardWidgetField> Fields { get; set; }

        /// <summary>
        /// Not a column; stays null until assigned.
        /// </summary>
        [Ignore] public IEnumerable<MobileDashboardWidgetRecordDefinition> RecordDefinitions { get; set; }

        public bool AllRecordDefinitions { get; set; }

        [Indexed, SyncForeignKey(typeof(MobileDashboard)), ForeignKey(typeof(MobileDashboard))]
        public int MobileDashboardID { get; set; }

        /// <summary>
        /// Resolved lazily from MobileDashboardID.
        /// </summary>
        [Ignore]
        public MobileDashboard MobileDashboard => LazyLoader.Getter<MobileDashboardWidget, MobileDashboard>(this, model => model.MobileDashboardID);

        public Colour Colour { get; set; }
    }
}
