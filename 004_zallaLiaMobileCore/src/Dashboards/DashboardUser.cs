/*
 * SQLite row that links a user to a dashboard widget field. The field link is a sync foreign key,
 * but the user link is a plain indexed integer that is looked up by property.
 */
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using SQLite;

namespace zallaLia.Mobile.Core.Dashboards
{
    [IgnoreServerProperty("User")]
    public class DashboardUser : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement] public int ID { get; set; }
        [Indexed(), MaxLength(36)] public string SyncGuid { get; set; }
        [Indexed] public int SyncID { get; set; }

        /// <summary>
        /// Matches UserID against the ProjectUser's UserSyncID property rather than its primary
        /// key, so UserID holds that value, not a local ID.
        /// </summary>
        [Ignore]
        public ProjectUser ProjectUser => LazyLoader.PropertyGetter<ProjectUser>("UserSyncID", UserID);

        //key to user
        [Indexed] public int UserID { get; set; }

        //key to MobileDashboardWidgetField
        [Indexed, SyncForeignKey(typeof(MobileDashboardWidgetField)), ForeignKey(typeof(MobileDashboardWidgetField))] public int MobileDashboardWidgetFieldID { set; get; }

        [Ignore]
        public MobileDashboardWidgetField MobileDashboardWidgetField
            => LazyLoader.Getter<DashboardUser, MobileDashboardWidgetField>(this, model => model.MobileDashboardWidgetFieldID);
    }
}
