/*
 * Stores workflows on the device as synced SQLite tables. A Workflow has versions, each
 * WorkflowVersion owns nodes, WorkflowNodeRelationship rows form parent-to-child edges between
 * nodes, and WorkflowRole rows link roles to a workflow. A node can also point at a following
 * node, an optional record field definition and an optional form. Parent objects are reached from
 * the stored integer IDs through Getter on each read, except NextNode, which asks the
 * IWorkflowRepository resolved from the MvvmCross container. Collection properties are not columns
 * and stay null until other code fills them.
 */
using System.Collections.Generic;
using Cirrious.CrossCore;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Repositories;
using SQLite;
using Sync = zallaLia.Mobile.Core.Data.Records.ISyncObject;

namespace zallaLia.Mobile.Core.Data.Workflows
{
    [IgnoreServerProperty("RootConditionBlockID")]
    [IgnoreServerProperty("MappingID")]
    [IgnoreServerProperty("XPosition")]
    [IgnoreServerProperty("YPosition")]
    [IgnoreServerProperty("WorkflowActionID")]
    public class WorkflowNode : IRecord, Sync
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// Self-reference to another WorkflowNode. Its ForeignKey switches RequiresAccessor off,
        /// and the NextNode property below reads it through the repository instead of Getter.
        /// </summary>
        [Indexed, SyncForeignKey(typeof (WorkflowNode)), ForeignKey(typeof (WorkflowNode), RequiresAccessor = false)]
        public int NextNodeID { get; set; }

        [IgnoreIndexConvention]
        public int NodeTypeID { get; set; }

        [Ignore]
        public WorkflowNode NextNode
        {
            // Resolves the repository and asks it for the node on every read, so nothing is cached
            // on this object. The result is whatever the repository returns for the current
            // NextNodeID.
            get { return Mvx.Resolve<IWorkflowRepository>().GetWorkflowNode(NextNodeID); }
        }

        /// <summary>
        /// Nullable, so a node can have no field definition. Its ForeignKey also has
        /// RequiresAccessor off, though an accessor is still declared below.
        /// </summary>
        [IgnoreIndexConvention]
        [SyncForeignKey(typeof(RecordFieldDefinition))]
        [ForeignKey(typeof(RecordFieldDefinition), RequiresAccessor = false)]
        public int? RecordFieldDefinitionID { get; set; }

        [Ignore]
        public RecordFieldDefinition RecordFieldDefinition { get { return this.Getter<WorkflowNode, RecordFieldDefinition>(model => model.RecordFieldDefinitionID); } }

        [Ignore]
        public IEnumerable<WorkflowNodeRelationship> Relations { get; set; }

        [Indexed]
        [SyncForeignKey(typeof (WorkflowVersion))]
        [ForeignKey(typeof (WorkflowVersion))]
        public int WorkflowVersionID { get; set; }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }

        [Indexed]
        public int SyncID { get; set; }

        /// <summary>
        /// Nullable like RecordFieldDefinitionID, so a node can have no form; the WorkflowForm
        /// property passes this ID to Getter.
        /// </summary>
        [IgnoreIndexConvention]
        [ForeignKey(typeof (WorkflowForm), RequiresAccessor = false)]
        [SyncForeignKey(typeof (WorkflowForm))]
        public int? WorkflowFormID { get; set; }

        public string Title { get; set; }

        [Ignore]
        public WorkflowForm WorkflowForm
        {
            get { return this.Getter<WorkflowNode, WorkflowForm>(model => model.WorkflowFormID); }
        }

        [Ignore]
        public WorkflowVersion WorkflowVersion
        {
            get { return this.Getter<WorkflowNode, WorkflowVersion>(model => model.WorkflowVersionID); }
        }

        [Ignore]
        public IEnumerable<WorkflowChoice> Choices { get; set; }

        [Ignore]
        public IEnumerable<WorkflowNodeRole> WorkflowNodeRoles { get; set; }

        [Ignore]
        public IEnumerable<WorkflowNodeFieldDefinition> WorkflowNodeFieldDefinitions { get; set; }
    }

    public class WorkflowNodeRelationship : IRecord, Sync
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed]
        [SyncForeignKey(typeof (WorkflowNode), Name = "ParentNode")]
        [ForeignKey(typeof (WorkflowNode))]
        public int ParentNodeID { get; set; }

        /// <summary>
        /// ParentNodeID carries Indexed and ChildNodeID does not. Both columns reference
        /// WorkflowNode, and only the SyncForeignKey Name separates them.
        /// </summary>
        [IgnoreIndexConvention]
        [SyncForeignKey(typeof (WorkflowNode), Name = "ChildNode")]
        [ForeignKey(typeof (WorkflowNode))]
        public int ChildNodeID { get; set; }

        public int SortOrder { get; set; }

        [Ignore]
        public WorkflowNode ParentNode { get { return this.Getter<WorkflowNodeRelationship, WorkflowNode>(model => model.ParentNodeID); } }

        [Ignore]
        public WorkflowNode ChildNode { get { return this.Getter<WorkflowNodeRelationship, WorkflowNode>(model => model.ChildNodeID); } }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }

        [Indexed]
        public int SyncID { get; set; }
    }


    /// <summary>
    /// Join table between Roles.Role and Workflow with no navigation properties; both ID columns
    /// are indexed.
    /// </summary>
    public class WorkflowRole : IRecord, Sync
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed]
        [ForeignKey(typeof (Roles.Role), RequiresAccessor = false)]
        [SyncForeignKey(typeof (Roles.Role))]
        public int RoleID { get; set; }

        [Indexed]
        [ForeignKey(typeof (Workflow))]
        [SyncForeignKey(typeof (Workflow))]
        public int WorkflowID { get; set; }

        [Indexed]
        public int SyncID { get; set; }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }
    }

    [IgnoreServerProperty("IsDraft")]
    [IgnoreServerProperty("UpdatedByUserID")]
    [IgnoreServerProperty("CreatedByUserID")]
    [IgnoreServerProperty("UpdatedAt")]
    public class WorkflowVersion : IRecord, Sync
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }

        [SyncForeignKey(typeof (Workflow))]
        [Indexed, ForeignKey(typeof (Workflow))]
        public int WorkflowID { get; set; }

        [Ignore]
        public Workflow Workflow { get { return this.Getter<WorkflowVersion, Workflow>(model => model.WorkflowID); } }

        /// <summary>
        /// VersionNumber is stored as given; nothing in this class keeps it unique for a
        /// WorkflowID.
        /// </summary>
        public int VersionNumber { get; set; }

        [Ignore]
        public IEnumerable<WorkflowNode> Nodes { get; set; }

        [Indexed]
        public int SyncID { get; set; }
    }
}
