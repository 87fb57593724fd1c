/*
 * SQLite-mapped, syncable join row that links a record field definition to a workflow node. Each
 * link is stored as an indexed integer key. The matching property is marked Ignore, so it is not a
 * stored column, and it resolves the related object through LazyLoader from that key.
 */
using SQLite;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Workflows;

namespace zallaLia.Mobile.Core
{
    public class WorkflowNodeFieldDefinition : ISyncObject, IRecord
    {
        /// <summary>
        /// Gets or sets the ID property
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// The related field definition ID
        /// </summary>
        [SyncForeignKey(typeof(RecordFieldDefinition), Name = "RecordFieldDefinition")]
        [ForeignKey(typeof(RecordFieldDefinition), RequiresAccessor = false)]
        [Indexed]
        public int RecordFieldDefinitionID { get; set; }

        /// <summary>
        /// Read-only, so the relation can change only through RecordFieldDefinitionID.
        /// </summary>
        [Ignore]
        public RecordFieldDefinition RecordFieldDefinition
        {
            // The lambda tells LazyLoader which key property to read when it looks up the related
            // definition.
            get { return LazyLoader.Getter<WorkflowNodeFieldDefinition, RecordFieldDefinition>(this, x => x.RecordFieldDefinitionID); }
        }

        /// <summary>
        /// The related workflow node ID
        /// </summary>
        [SyncForeignKey(typeof(WorkflowNode), Name = "WorkflowNode")]
        [ForeignKey(typeof(WorkflowNode))]
        [Indexed]
        public int WorkflowNodeID { get; set; }

        [Ignore]
        public WorkflowNode WorkflowNode
        {
            get { return LazyLoader.Getter<WorkflowNodeFieldDefinition, WorkflowNode>(this, x => x.WorkflowNodeID); }
        }

        #region ISyncObject fields
        /// <summary>
        /// Sync identity fields, both indexed. The GUID is capped at 36 characters, which is the
        /// length of a hyphenated GUID string.
        /// </summary>
        [Indexed]
        [MaxLength(36)]
        public string SyncGuid { get; set; }

        [Indexed]
        public int SyncID { get; set; }
        #endregion
    }
}
