/*
 * Stored dashboard header for a project, holding a name and description, with its widgets kept
 * outside the table.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using MoreLinq;
using SQLite;

namespace zallaLia.Mobile.Core.Dashboards
{
    public class MobileDashboard : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement] public int ID { get; set; }
        [Indexed(), MaxLength(36)] public string SyncGuid { get; set; }
        [Indexed] public int SyncID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Marked Ignore, so it is not a column; it stays null unless other code assigns it.
        /// </summary>
        [Ignore] public IEnumerable<MobileDashboardWidget> DashboardWidgets { get; set; }

        /// <summary>
        /// The only key in these dashboard tables marked SyncRoot, and it has no SyncForeignKey.
        /// </summary>
        [SyncRoot, Indexed, ForeignKey(typeof(Project))]
        public int ProjectID { get; set; }

        [Ignore] public Project Project => LazyLoader.Getter<MobileDashboard, Project>(this, model => model.ProjectID);
    }
}
