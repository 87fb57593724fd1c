/*
 * SQLite row that links one role to one dashboard widget field. Both links are stored as integer
 * keys and resolved on read through LazyLoader, while SyncGuid and SyncID carry the row's sync
 * identity as an ISyncObject.
 */
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Roles;
using SQLite;

namespace zallaLia.Mobile.Core.Dashboards
{
    public class DashboardRole : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement] public int ID { get; set; }
        [Indexed(), MaxLength(36)] public string SyncGuid { get; set; }

        //key to role
        [Indexed, SyncForeignKey(typeof(Role)), ForeignKey(typeof(Role), RequiresAccessor = false)] public int RoleID { set; get; }

        /// <summary>
        /// Marked Ignore, so it is not a column; LazyLoader resolves the Role from RoleID.
        /// </summary>
        [Ignore] public Role Role => LazyLoader.Getter<DashboardRole, Role>(this, model => model.RoleID);

        //key to MobileDashboardWidgetField
        [Indexed, SyncForeignKey(typeof(MobileDashboardWidgetField)), ForeignKey(typeof(MobileDashboardWidgetField))] public int MobileDashboardWidgetFieldID { set; get; }

        /// <summary>
        /// Not stored; resolved from MobileDashboardWidgetFieldID in the same way as Role.
        /// </summary>
        [Ignore]
        public MobileDashboardWidgetField MobileDashboardWidgetField
            => LazyLoader.Getter<DashboardRole, MobileDashboardWidgetField>(this, model => model.MobileDashboardWidgetFieldID);

        [Indexed] public int SyncID { get; set; }
    }
}
