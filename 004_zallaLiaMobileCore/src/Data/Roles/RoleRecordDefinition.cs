/*
 * SQLite row linking a role to one record definition through the indexed RoleID and
 * RecordDefinitionID keys, each marked ForeignKey and SyncForeignKey, with SyncID and a
 * 36-character SyncGuid for sync identity.
 */
namespace zallaLia.Mobile.Core.Data.Roles
{
    using Data.Local;
    using Records;
    using SQLite;

    public class RoleRecordDefinition : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof(Role))]
        [SyncForeignKey(typeof(Role))]
        [Indexed]
        public int RoleID { get; set; }

        [ForeignKey(typeof(RecordDefinition), RequiresAccessor = false)]
        [SyncForeignKey(typeof(RecordDefinition))]
        [Indexed]
        public int RecordDefinitionID { get; set; }

        [Indexed]
        public int SyncID { get; set; }
        
        [Indexed]
        [MaxLength(36)]
        public string SyncGuid { get; set; }
    }
}
