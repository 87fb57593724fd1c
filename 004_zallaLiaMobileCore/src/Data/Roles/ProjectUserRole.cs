/*
 * SQLite row linking a project user to a role. Both links are indexed integer keys marked
 * ForeignKey and SyncForeignKey, and the indexed SyncID and 36-character SyncGuid give the row its
 * sync identity.
 */
namespace zallaLia.Mobile.Core.Data.Roles
{
    using Data.Local;
    using Records;
    using SQLite;

    public class ProjectUserRole : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof(ProjectUser))]
        [SyncForeignKey(typeof(ProjectUser))]
        [Indexed]
        public int ProjectUserID { get; set; }

        [ForeignKey(typeof(Role), RequiresAccessor = false)]
        [SyncForeignKey(typeof(Role))]
        [Indexed]
        public int RoleID { get; set; }

        [Indexed]
        public int SyncID { get; set; }

        [Indexed]
        [MaxLength(36)]
        public string SyncGuid { get; set; }
    }
}
