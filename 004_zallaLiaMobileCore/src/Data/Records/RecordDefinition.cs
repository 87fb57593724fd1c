/*
 * Describes one kind of record in a project: its singular and plural names, field prefix, colour,
 * icon and attachment settings. Scalar settings are table columns. Field definitions, workflows,
 * steps, views and completion information are marked Ignore, so they stay null until assigned.
 * GetPlaceholderRecord uses the loaded Fields to build an unsaved Record that has one empty field
 * per definition.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.ProgressScheduleViews;
using zallaLia.Mobile.Core.Data.Steps;
using zallaLia.Mobile.Core.Data.Workflows;
using SQLite;
using Project = zallaLia.Mobile.Core.Data.Local.Project;

namespace zallaLia.Mobile.Core.Data.Records
{
    [NeverDeletedRemotely]
    [IgnoreServerProperty("ViewID")]
    [IgnoreServerProperty("MaxRecordID")]
    [IgnoreServerProperty("IsChildRecord")]
    [IgnoreServerProperty("IsTask")]
    public class RecordDefinition : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        [Indexed, SyncRoot]
        public int ProjectID { get; set; }
        public string NameSingular { get; set; }
        public string NamePlural { get; set; }
        public string FieldPrefix { get; set; }
        public RecordColor Color { get; set; }
        public RecordIcon Icon { get; set; }
        public bool RequireAttachment { get; set; }
        public bool DisableAttachments { get; set; }

        [Indexed]
        public int SyncID { get; set; }

        [Ignore]
        public IEnumerable<RecordFieldDefinition> Fields { get; set; }
        [Ignore]
        public IEnumerable<Workflow> Workflows { get; set; }

        [Ignore]
        public RecordDefinitionView View { get { return LazyLoader.Getter<RecordDefinition, RecordDefinitionView>(this, model => model.RecordDefinitionViewID); } }

        /// <summary>
        /// This is not nullable, so the default view key is 0 when unset. View resolves it lazily.
        /// </summary>
        [IgnoreIndexConvention, SyncForeignKey(typeof(RecordDefinitionView))]
        public int RecordDefinitionViewID { get; set; }
        [Indexed, MaxLength(SyncObjectConsts.RECORD_GUID_LENGTH)]
        public string SyncGuid { get; set; }
        
        [Ignore]
        public Project Project { get { return LazyLoader.Getter<RecordDefinition, Project>(this, model => model.ProjectID); } }
        
        /// <summary>
        /// This is nullable, so a definition may name no created-by field.
        /// </summary>
        [IgnoreIndexConvention, SyncForeignKey(typeof(RecordFieldDefinition), Name = "CreatedByField")]
        public int? CreatedByFieldID { get; set; }
        [Ignore]
        public RecordFieldDefinition CreatedByFieldDefinition { get { return LazyLoader.Getter<RecordDefinition, RecordFieldDefinition>(this, model => model.CreatedByFieldID); }}
        /// <summary>
        /// This reads the same CreatedByFieldID as CreatedByFieldDefinition, so both getters
        /// resolve to the same field definition.
        /// </summary>
        [Ignore]
        public RecordFieldDefinition CreatedByField { get { return LazyLoader.Getter<RecordDefinition, RecordFieldDefinition>(this, model => model.CreatedByFieldID); }}

        /// <summary>
        /// Builds an unsaved Record with IsPlaceholder set and one RecordField per field
        /// definition, each carrying only its definition ID. For example, definitions 7 and 9 give
        /// two fields tagged 7 and 9. Frames, plan links and files start as empty lists, while
        /// comments, links and step associations stay null and ProjectID stays 0. Fields must be
        /// assigned first, or the Select throws ArgumentNullException.
        /// </summary>
        public Record GetPlaceholderRecord()
        {
            return new Record
            {
                IsPlaceholder = true,
                RecordDefinitionID = ID,
                Fields = Fields.Select(field => new RecordField { RecordFieldDefinitionID = field.ID }).ToList(),
                Frames = new List<RecordFrame>(),
                PlanLinks = new List<Plans.PlanLink>(),
                RecordFiles = new List<RecordFile>()
            };
        }
        
        [Ignore]
        public IEnumerable<StepDefinition> StepDefinitions { get; set; }

        [Ignore]
        public IEnumerable<StepLink> StepLinks { get; set; }

        [Ignore]
        public IEnumerable<RecordDefinitionCompletionInformation> RecordDefinitionCompletionInformations { get; set; }

        [Ignore]
        public IEnumerable<RecordDefinitionView> RecordDefinitionViews { get; set; }

        [Ignore]
        public IEnumerable<ProgressScheduleView> ProgressScheduleViews { get; set; }
    }
}
