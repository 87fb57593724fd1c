/*
 * Defines one stored, synced instance of a record definition in a project. Columns hold its keys,
 * sync identity, revision and client-side state. The child collections (fields, frames, files,
 * comments, links, plan links and step associations) are marked Ignore, so they stay null until
 * assigned. Lazy getters resolve the definition, project, workflow version and current node from
 * their ID columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Workflows;
using MoreLinq;

namespace zallaLia.Mobile.Core.Data.Records
{
    [IgnoreServerProperty("IsChildRecord")]
    public class Record : IRecord, ISyncObject, IComplexObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [SyncRoot, Indexed, ForeignKey(typeof(Local.Project), RequiresAccessor = false)]
        public int ProjectID { get; set; }
        [Indexed]
        public int RecordID { get; set; }
        /// <summary>
        /// RecordDefinition.GetPlaceholderRecord sets this to true on the records it builds.
        /// </summary>
        [ClientSideOnly]
        public bool IsPlaceholder { get; set; }

        [Indexed, SyncForeignKey(typeof(WorkflowVersion))]
        public int WorkflowVersionID { get; set; }
        [Indexed, SyncForeignKey(typeof(RecordDefinition))]
        public int RecordDefinitionID { get; set; }
        /// <summary>
        /// This is nullable, so a record can have no current workflow node. CurrentNode resolves it
        /// lazily.
        /// </summary>
        [Indexed, SyncForeignKey(typeof(WorkflowNode))]
        public int? CurrentNodeID { get; set; }
        
        [Ignore]
        public IEnumerable<PlanLink> PlanLinks { get; set; }
        [Ignore]
        public IEnumerable<RecordField> Fields { get; set; }

        [Ignore]
        public RecordDefinition RecordDefinition { get { return LazyLoader.Getter<Record, RecordDefinition>(this, model => model.RecordDefinitionID); } }

        [Indexed, MaxLength(SyncObjectConsts.RECORD_GUID_LENGTH)]
        public string SyncGuid { get; set; }
        [Indexed, ClientSideOnly, MaxLength(SyncObjectConsts.RECORD_GUID_LENGTH)]
        public string UniqueMobileKey { get; set; }

        [Indexed]
        public int SyncID { get; set; }
        public int Revision { get; set; }
        
        /// <summary>
        /// Returns the first field whose definition ID matches, or null when none does. It throws
        /// ArgumentNullException if Fields was never assigned. On a placeholder record every
        /// defined field has an entry, so any valid definition ID is found.
        /// </summary>
        public RecordField TryGetFieldForDefinition(int fieldDefinitionID)
        {
            return Fields.FirstOrDefault(field => field.RecordFieldDefinitionID == fieldDefinitionID);
        }

        [Ignore]
        public bool BypassFrames { get; set; }
        [Ignore]
        public IEnumerable<RecordFrame> Frames { get; set; }
        
        [Ignore]
        public IEnumerable<RecordFile> RecordFiles { get; set; }

        [Ignore]
        public Local.Project Project { get { return LazyLoader.Getter<Record, Local.Project>(this, model => model.ProjectID); } }
        
        [Ignore]
        public WorkflowVersion WorkflowVersion { get { return LazyLoader.Getter<Record, WorkflowVersion>(this, model => model.WorkflowVersionID); } }
        [Ignore]
        public WorkflowNode CurrentNode { get {  return LazyLoader.Getter<Record, WorkflowNode>(this, model => model.CurrentNodeID); } }
        
        [Ignore]
        public IEnumerable<RecordComment> RecordComments { get; set; }

        [Ignore]
        public IEnumerable<RecordLink> LinkedTo { get; set; }
        [Ignore]
        public IEnumerable<RecordLink> LinkedFrom { get; set; }

        [ClientSideOnly]
        public string Body { get; set; }

        [ClientSideOnly]
        public bool Processed { get; set; }

        /// <summary>
        /// LastUpdated is not nullable, while CreationDate may be null.
        /// </summary>
        [ClientSideOnly]
        public DateTime LastUpdated { get; set; }
        [ClientSideOnly]
        public DateTime? CreationDate { get; set; }

        [Ignore]
        public IEnumerable<Steps.StepAssociation> StepAssociations { get; set; }
    }
}
