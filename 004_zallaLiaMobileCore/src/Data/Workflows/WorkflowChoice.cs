/*
 * Maps one named, ordered choice as a SQLite row holding two WorkflowNode keys, WorkflowNodeID and
 * TargetNodeID, each read back as a node through LazyLoader.Getter. Its role and field-definition
 * collections are not columns and stay null until assigned.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Data.Workflows
{
    public class WorkflowChoice : ISyncObject, IRecord
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed, SQLite.MaxLength(36)]
        public string SyncGuid { get; set; }

        public String Name { get; set; }

        /// <summary>
        /// Both keys point at WorkflowNode, so the Name given to SyncForeignKey, TargetNode here
        /// and WorkflowNode below, is what tells the two apart.
        /// </summary>
        [ForeignKey(typeof(WorkflowNode)), SyncForeignKey(typeof(WorkflowNode), Name = "TargetNode"), Indexed]
        public int TargetNodeID { get; set; }
        [Ignore]
        public WorkflowNode TargetNode { get { return LazyLoader.Getter<WorkflowChoice, WorkflowNode>(this, model => model.TargetNodeID); } }

        [ForeignKey(typeof(WorkflowNode)), SyncForeignKey(typeof(WorkflowNode), Name = "WorkflowNode"), Indexed]
        public int WorkflowNodeID { get; set; }
        [Ignore]
        public WorkflowNode WorkflowNode { get { return LazyLoader.Getter<WorkflowChoice, WorkflowNode>(this, model => model.WorkflowNodeID); } }

        public int SortOrder { get; set; }

        [Indexed]
        public int SyncID { get; set; }

        [Ignore]
        public IEnumerable<WorkflowChoiceRole> WorkflowChoiceRoles { get; set; }

        [Ignore]
        public IEnumerable<WorkflowChoiceFieldDefinition> WorkflowChoiceFieldDefinitions { get; set; }
    }
}
