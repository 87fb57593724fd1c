/*
 * Maps one field on a workflow form section as a SQLite row, with display text, required and start
 * flags, a field type and a key to its record field definition. Getter-only properties derive
 * values from the stored keys: two return the same record field definition, one the section, and
 * FieldName is built from SyncID.
 */
using System;
using System.Collections.Generic;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Data.Workflows
{
    /// <summary>
    /// RecordDefinitionContextID and SectionID are named in IgnoreServerProperty and have no
    /// property here.
    /// </summary>
    [IgnoreServerProperty("RecordDefinitionContextID"), IgnoreServerProperty("SectionID")]
    public class WorkflowFormField : IRecord, ISyncObject
    {
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		[ForeignKey(typeof(WorkflowFormSection)), SyncForeignKey(typeof(WorkflowFormSection)), Indexed]
		public int WorkflowFormSectionID { get; set; }

		public String Title { get; set; }

		public String Description { get; set; }

		public bool IsRequired { get; set; }

		public bool CanStartWorkflow { get; set; }

		public String InfoField { get; set; }

        [ForeignKey(typeof(RecordFieldDefinition), RequiresAccessor = false), SyncForeignKey(typeof(RecordFieldDefinition)), Indexed]
        public int RecordFieldDefinitionID { get; set; }
        [Ignore]
        public RecordFieldDefinition Field { get { return LazyLoader.Getter<WorkflowFormField, RecordFieldDefinition>(this, model => model.RecordFieldDefinitionID); } }

        /// <summary>
        /// For SyncID 17 this yields "value_17"; it follows SyncID on every read, and an unset
        /// SyncID of 0 gives "value_0".
        /// </summary>
        [Ignore]
        public string FieldName { get { return string.Format("value_{0}", SyncID); } }

		[Indexed]
		public int SyncID { get; set; }

        public int SortOrder { get; set; }

        [Indexed, SQLite.MaxLength(36)]
		public string SyncGuid { get; set; }

        [Ignore]
        public RecordFieldDefinition RecordFieldDefinition { get { return LazyLoader.Getter<WorkflowFormField, RecordFieldDefinition>(this, model => RecordFieldDefinitionID); } }

        [Ignore]
        public WorkflowFormSection Section { get { return LazyLoader.Getter<WorkflowFormField, WorkflowFormSection>(this, model => model.WorkflowFormSectionID); } }

		[Ignore]
		public IEnumerable<FormFieldWorkflow> Workflows { get; set; }
		
		public WorkflowFormFieldType Type { get; set; }

		public bool IsTimestamp { get; set; }
	}
}
