/*
 * SQLite-mapped, syncable join row that links a role to a workflow node. Its links are indexed
 * integer foreign keys, each paired with an ignored, read-only property that lazily loads the
 * related object through LazyLoader.
 */
using SQLite;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Roles;
using zallaLia.Mobile.Core.Data.Workflows;

namespace zallaLia.Mobile.Core
{
    public class WorkflowNodeRole : ISyncObject, IRecord
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// Unlike the key for WorkflowNodeID, the ForeignKey attribute on this key sets
        /// RequiresAccessor to false.
        /// </summary>
        [SyncForeignKey(typeof(Role), Name = "Role")]
        [ForeignKey(typeof(Role), RequiresAccessor = false)]
        [Indexed]
        public int RoleID { get; set; }

        [Ignore]
        public Role Role
        {
            get { return LazyLoader.Getter<WorkflowNodeRole, Role>(this, x => x.RoleID); }
        }

        [SyncForeignKey(typeof(WorkflowNode), Name = "WorkflowNode")]
        [ForeignKey(typeof(WorkflowNode))]
        [Indexed]
        public int WorkflowNodeID { get; set; }

        [Ignore]
        public WorkflowNode WorkflowNode
        {
            get { return LazyLoader.Getter<WorkflowNodeRole, WorkflowNode>(this, x => x.WorkflowNodeID); }
        }
   
        #region ISyncObject fields
        /// <summary>
        /// Indexed sync identity, where 36 characters fits a hyphenated GUID string.
        /// </summary>
        [Indexed]
        [MaxLength(36)]
        public string SyncGuid { get; set; }

        [Indexed]
        public int SyncID { get; set; }
        #endregion
    }
}
