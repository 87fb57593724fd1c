/*
 * SQLite row that ties a role to one option group, with ReadAll and WriteAll flags. RoleID points
 * to Role and OptionGroupID to OptionGroup, each marked ForeignKey and SyncForeignKey. The Values
 * collection of RoleValue items is marked Ignore, so it is stored as no column.
 */
namespace zallaLia.Mobile.Core.Data.Roles
{
    using System.Collections.Generic;
    using Data.Local;
    using Records;
    using SQLite;

    public class RoleOptionGroup : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof(Role))]
        [SyncForeignKey(typeof(Role))]
        [Indexed]
        public int RoleID { get; set; }

        [ForeignKey(typeof(OptionGroup), RequiresAccessor = false)]
        [SyncForeignKey(typeof(OptionGroup))]
        [Indexed]
        public int OptionGroupID { get; set; }

        [Ignore]
        public IEnumerable<RoleValue> Values { get; set; }

        [Indexed]
        public int SyncID { get; set; }
        
        public bool ReadAll { get; set; }

        public bool WriteAll { get; set; }
        
        [Indexed]
        [MaxLength(36)]
        public string SyncGuid { get; set; }
    }
}
