/*
 * Maps a SQLite row linking a workflow form field to a workflow, with accessors that fetch both
 * ends through LazyLoader.Getter and a Roles collection that is not stored.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Data.Workflows
{
    public class FormFieldWorkflow : IRecord, ISyncObject
    {
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		[ForeignKey(typeof(WorkflowFormField), RequiresAccessor = true), SyncForeignKey(typeof(WorkflowFormField)), Indexed]
		public int WorkflowFormFieldID { get; set; }
        [Ignore]
        public WorkflowFormField WorkflowFormField { get { return LazyLoader.Getter<FormFieldWorkflow, WorkflowFormField>(this, model => model.WorkflowFormFieldID); } }

		[ForeignKey(typeof(Workflow), RequiresAccessor = false), SyncForeignKey(typeof(Workflow)), Indexed]
		public int WorkflowID { get; set; }
        [Ignore]
        public Workflow Workflow { get { return LazyLoader.Getter<FormFieldWorkflow, Workflow>(this, model => model.WorkflowID); } }

        /// <summary>
        /// [Ignore] keeps Roles out of the table, so it stays null until code assigns it.
        /// </summary>
        [Ignore]
        public IEnumerable<FormFieldWorkflowRole> Roles { get; set; }

        /// <summary>
        /// MaxLength(36) matches the length of a hyphenated GUID string.
        /// </summary>
        [Indexed, SQLite.MaxLength(36)]
		public string SyncGuid { get; set; }

		[Indexed]
		public int SyncID { get; set; }
	}
}
