/*
 * SQLite row for a role within a project, holding its name and an AllRecords flag, with ProjectID
 * marked SyncRoot. The two collections, option groups and record definitions, are marked Ignore,
 * so they are stored as no columns; RoleOptionGroup and RoleRecordDefinition point back here
 * through RoleID.
 */
namespace zallaLia.Mobile.Core.Data.Roles
{
    using System.Collections.Generic;
    using Data.Local;
    using Records;
    using SQLite;

    [IgnoreServerProperty("State")]
    public class Role : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [SyncRoot]
        [Indexed]
        [ForeignKey(typeof(Project))]
        public int ProjectID { get; set; }

        public string Name { get; set; }
        
        [Indexed]
        public int SyncID { get; set; }

        public bool AllRecords { get; set; }

        [Ignore]
        public IEnumerable<RoleOptionGroup> RoleOptionGroups { get; set; }

        [Ignore]
        public IEnumerable<RoleRecordDefinition> RoleRecordDefinitions { get; set; }
        
        [Indexed]
        [MaxLength(36)]
        public string SyncGuid { get; set; }
    }   
}
